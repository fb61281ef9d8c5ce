/*
 * Defines a MediatR request that carries four string identifiers, each bound to a camel-case JSON
 * key, and expects an Envelope wrapping GetSmartEInvoiceRestApiClientInfoResponse.
 */
using MediatR;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetSmartEInvoiceRestApiClientInfo
{
    public class GetSmartEInvoiceRestApiClientInfoQuery : IRequest<Envelope<GetSmartEInvoiceRestApiClientInfoResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("companyID")]
        public string CompanyID { get; set; }

        [JsonPropertyName("userID")]
        public string UserID { get; set; }
    }
}
