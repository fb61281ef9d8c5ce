/*
 * Carries the input for looking up one company's tax account mapping. The JSON names are fixed by
 * the attributes, so renaming the C# properties leaves the wire format unchanged.
 */
using MediatR;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxAccountInfoByTaxIDCompany
{
    public class GetTaxAccountInfoByTaxIDCompanyQuery : IRequest<Envelope<GetTaxAccountInfoByTaxIDCompanyResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("taxID")]
        public string TaxID { get; set; }

        [JsonPropertyName("companyID")]
        public string CompanyID { get; set; }
    }
}
