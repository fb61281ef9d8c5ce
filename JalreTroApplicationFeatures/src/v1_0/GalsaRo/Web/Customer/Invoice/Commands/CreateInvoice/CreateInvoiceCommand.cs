/*
 * Describes the payload for creating a customer invoice as a MediatR request answered with an
 * Envelope of CreateInvoiceResponse, plus a header-and-details pair and a result shape holding an
 * id with success or error text.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Invoice;
using JalreTro.Application.Common.Models;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MediatR;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Commands.CreateInvoice
{
    public class CreateInvoiceCommand : IRequest<Envelope<CreateInvoiceResponse>>
    {
        #region Base Parameters
        /// <summary>
        /// Each JsonPropertyName pins the camel-case key System.Text.Json reads, so renaming a
        /// property keeps the wire format.
        /// </summary>
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        [JsonPropertyName("invoiceHeader")]
        public InvoiceHeader InvoiceHeader { get; set; }
        [JsonPropertyName("invoiceDetails")]
        public List<InvoiceDetail> InvoiceDetails { get; set; }
        [JsonPropertyName("documentAsID")]
        public string DocumentAsID { get; set; }
        [JsonPropertyName("objectTarget")]
        public string ObjectTarget { get; set; }
        [JsonPropertyName("documentDID")]
        public string DocumentDID { get; set; }
        /// <summary>
        /// A missing isDefault key leaves this false.
        /// </summary>
        [JsonPropertyName("isDefault")]
        public bool IsDefault { get; set; }
        #endregion
    }
    public class CreateInvoice
    {
        public InvoiceHeader DocumentHeader { get; set; }

        public List<InvoiceDetail> DocumentDetails { get; set; }
    }

    public class ApiResult
    {
        public string Id { get; set; }

        public string SuccessMessage { get; set; }

        public string ErrorMessage { get; set; }
    }

}
