/*
 * Describes the request to update a customer invoice and the shapes that go with it. The MediatR
 * request carries tenant and configuration identifiers, an invoice header and its detail lines,
 * and resolves to an enveloped UpdateInvoiceResponse. UpdateInvoice pairs a header with its
 * details under document-named properties, and ApiResult holds an id alongside success and error
 * messages.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;

using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Net.Http;
using JalreTro.Domain.Entities;

using System.Text.Json.Serialization;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Invoice;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Commands.UpdateInvoice
{
    /// <summary>
    /// The JSON names fix the camel-case keys the request binds from, whatever the C# property
    /// casing.
    /// </summary>
    public class UpdateInvoiceCommand : IRequest<Envelope<UpdateInvoiceResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        [JsonPropertyName("invoiceHeader")]
        public InvoiceHeader InvoiceHeader { get; set; }
        [JsonPropertyName("invoiceDetails")]
        public List<InvoiceDetail> InvoiceDetails { get; set; }
    }

    public class UpdateInvoice
    {
        public InvoiceHeader DocumentHeader { get; set; }
        public List<InvoiceDetail> DocumentDetails { get; set; }
    }

    /// <summary>
    /// The id and the two message fields are independent strings; nothing here ties which of them
    /// is set to success or failure.
    /// </summary>
    public class ApiResult
    {
        public string Id { get; set;}
        public string SuccessMessage { get; set;}
        public string ErrorMessage { get; set;}
    }
}
