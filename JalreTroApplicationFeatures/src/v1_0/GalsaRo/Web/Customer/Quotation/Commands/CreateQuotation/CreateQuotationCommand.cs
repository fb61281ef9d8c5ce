/*
 * Carries a create-quotation request, a header plus its detail lines, and the document action
 * source fields into a MediatR pipeline. Explicit JSON names bind the incoming camelCase keys to
 * these properties. CreateQuotation holds the same kind of header and line data under
 * document-named properties, and ApiResult reports an id with a success or error message.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Quotation;
using JalreTro.Application.Common.Models;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Commands.CreateQuotation
{
    /// <summary>
    /// The handler for this request answers with an Envelope wrapping CreateQuotationResponse.
    /// </summary>
    public class CreateQuotationCommand : IRequest<Envelope<CreateQuotationResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string? ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string? GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("quotationHeader")]
        public QuotationHeader? QuotationHeader { get; set; }
        [JsonPropertyName("quotationDetails")]
        public List<QuotationDetail>? QuotationDetails { get; set; }


        //GalsaRo -Web -Customer -Document Action Source API
        [JsonPropertyName("documentAsID")]
        public string? DocumentAsID { get; set; }

        [JsonPropertyName("objectTarget")]
        public string? ObjectTarget { get; set; }

        [JsonPropertyName("documentDID")]
        public string? DocumentDID { get; set; }

        /// <summary>
        /// Non-nullable, so a payload that omits "isDefault" leaves it false.
        /// </summary>
        [JsonPropertyName("isDefault")]
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// Has no JsonPropertyName attributes, so serialized names follow the serializer's settings.
    /// </summary>
    public class CreateQuotation
    {
        public JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Quotation.QuotationHeader? DocumentHeader { get; set; }
        public List<JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Quotation.QuotationDetail>? DocumentDetails { get; set; }
    }
    public class ApiResult
    {
        public string? Id { get; set; }
        public string? SuccessMessage { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
