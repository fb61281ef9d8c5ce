/*
 * Input for reading one tax definition. The tenant and configuration IDs choose the database, and
 * TaxID names the AcTax row.
 */
using MediatR;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxInfoByTaxID
{
    public class GetTaxInfoByTaxIDQuery : IRequest<Envelope<GetTaxInfoByTaxIDResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("taxID")]
        public string TaxID { get; set; }
    }
}
