/*
 * Defines the MediatR request for updating a quotation, which is answered with an Envelope of
 * UpdateQuotationResponse. ERPTenantID and GalsaroConfigurationsID must be set, while the header
 * and detail lines carry the quotation content. UpdateQuotation holds the same header and details
 * under document-named properties. ApiResult carries an optional id and a success or error
 * message.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Quotation;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Commands.UpdateQuotation
{
    public class UpdateQuotationCommand : IRequest<Envelope<UpdateQuotationResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public required string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public required string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("quotationHeader")]
        public QuotationHeader QuotationHeader { get;  set; }

        [JsonPropertyName("quotationDetails")]
        public List<QuotationDetail> QuotationDetails { get; set; }
    }

    public class UpdateQuotation
    {
        public QuotationHeader DocumentHeader { get; set; }

        public List<QuotationDetail> DocumentDetails { get; set; }
    }

    /// <summary>
    /// Each of the three fields defaults to null, so a caller sets only the ones that apply to the
    /// outcome.
    /// </summary>
    public class ApiResult
    {
        public string? Id { get; set; } = null;

        public string? SuccessMessage { get; set; } = null;

        public string? ErrorMessage { get; set; } = null;
    }
}
