/*
 * Input for listing tax codes. The tenant and configuration IDs pick the database,
 * SelectedTaxMethod narrows the list by tax option, and each IsEnable flag adds its tax type only
 * when it equals exactly "Y".
 */
using MediatR;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Constants;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxCodesBySelectionMethod
{
    public class GetTaxCodesBySelectionMethodQuery : IRequest<Envelope<GetTaxCodesBySelectionMethodResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("taxSelectionMethod")]
        public TaxConstants.TaxSelectionMethod SelectedTaxMethod { get; set; }

        [JsonPropertyName("isEnableGST")]
        public string IsEnableGST { get; set; }

        [JsonPropertyName("isEnableSVT")]
        public string IsEnableSVT { get; set; }

        [JsonPropertyName("isEnableSLT")]
        public string IsEnableSLT { get; set; }
    }
}
