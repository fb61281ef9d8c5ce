/*
 * A MediatR request for tax information, bound from JSON through the System.Text.Json property
 * names below, and answered with an Envelope wrapping GetTaxInfoToSetResponse. It carries tenant,
 * configuration and company identifiers, two selection flags, a tax selection method, and two
 * loosely typed payloads.
 */
using MediatR;
using JalreTro.Application.Common.Constants;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxInfoToSet
{
    public class GetTaxInfoToSetQuery : IRequest<Envelope<GetTaxInfoToSetResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("isSelfRecipientSelection")]
        public bool IsSelfRecipientSelection { get; set; }

        [JsonPropertyName("isRealizedGainLossSelection")]
        public bool IsRealizedGainLossSelection { get; set; }

        [JsonPropertyName("taxSelectionMethod")]
        public TaxConstants.TaxSelectionMethod SelectedTaxMethod { get; set; }

        /// <summary>
        /// Declared as object, so the serializer keeps whatever JSON shape arrives, and the
        /// receiving code must inspect it itself.
        /// </summary>
        [JsonPropertyName("master")]
        public object MasterToCheck { get; set; }

        /// <summary>
        /// Also object-typed, with the same loose binding as MasterToCheck.
        /// </summary>
        [JsonPropertyName("detail")]
        public object DetailToCheck { get; set; }

        [JsonPropertyName("companyID")]
        public string CompanyID { get; set; }
    }
}
