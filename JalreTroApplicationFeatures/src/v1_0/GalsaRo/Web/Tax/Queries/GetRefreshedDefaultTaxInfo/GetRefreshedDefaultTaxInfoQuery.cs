/*
 * Request to reload one tax code's definition, rate and company account mapping, handled through
 * MediatR by GetRefreshedDefaultTaxInfoQueryHandler.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetRefreshedDefaultTaxInfo
{
    public class GetRefreshedDefaultTaxInfoQuery : IRequest<Envelope<GetRefreshedDefaultTaxInfoResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        /// <summary>
        /// Matched exactly against AcTaxID by all three of the handler's queries.
        /// </summary>
        [JsonPropertyName("taxID")]
        public string TaxID { get; set; }
    }
}
