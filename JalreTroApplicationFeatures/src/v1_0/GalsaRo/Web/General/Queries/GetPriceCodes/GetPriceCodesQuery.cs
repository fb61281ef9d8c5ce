/*
 * MediatR query asking for the price codes of one tenant configuration; it is served by
 * GetPriceCodesQueryHandler.
 */
using MediatR;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetPriceCodes
{
    public class GetPriceCodesQuery : IRequest<Envelope<GetPriceCodesResponse>>
    {
        #region Request Parameters
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        #endregion
    }
}
