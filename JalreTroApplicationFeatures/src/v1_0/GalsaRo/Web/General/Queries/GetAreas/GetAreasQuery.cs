using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAreas
{
    /// <summary>
    /// Query for Getting Areas
    /// </summary>
    public class GetAreasQuery : IRequest<Envelope<GetAreasResponse>>
    {
        /// <summary>
        /// ERP Tenant ID
        /// </summary>
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        /// <summary>
        /// GalsaRo Configurations ID
        /// </summary>
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
    }
}
