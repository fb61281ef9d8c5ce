/*
 * Request for the rate of one tax code in force on a document date, handled through MediatR by
 * GetEffectiveTaxInfoByTaxIDQueryHandler.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetEffectiveTaxInfoByTaxID
{
    public class GetEffectiveTaxInfoByTaxIDQuery : IRequest<Envelope<GetEffectiveTaxInfoByTaxIDResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        [JsonPropertyName("taxID")]
        public string TaxID { get; set; }
        /// <summary>
        /// This is a non-nullable DateTime, so an omitted value binds as DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("documentDate")]
        public DateTime DocumentDate { get; set; }
    }
}
