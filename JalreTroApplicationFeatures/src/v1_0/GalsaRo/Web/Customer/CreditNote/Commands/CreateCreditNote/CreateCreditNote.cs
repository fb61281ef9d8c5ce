/*
 * Defines the MediatR request for creating a credit note, including its JSON field names, plus
 * plain models for a header-with-details document and an API outcome. The command carries the
 * credit note's header and detail lines along with tenant, configuration and document identifiers.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.CreditNote;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Commands.CreateCreditNote;

/// <summary>
/// MediatR routes this request to the handler registered for its type, which answers with an
/// Envelope of CreateCreditNoteResponse.
/// </summary>
public class CreateCreditNoteCommand : IRequest<Envelope<CreateCreditNoteResponse>> {
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }
    [JsonPropertyName("galsaroConfigurationsID")]
    public string? GalsaroConfigurationsID { get; set; }

    [JsonPropertyName("creditNoteHeader")]
    public CreditNoteHeader CreditNoteHeader { get; set; }
    [JsonPropertyName("creditNoteDetails")]
    public List<CreditNoteDetail> CreditNoteDetails { get; set; }

    [JsonPropertyName("documentAsID")]
    public string? DocumentAsID { get; set; }
    [JsonPropertyName("objectTarget")]
    public string ObjectTarget { get; set; }
    [JsonPropertyName("documentDID")]
    public string DocumentDID { get; set; }
    /// <summary>
    /// When the JSON omits isDefault, this stays false.
    /// </summary>
    [JsonPropertyName("isDefault")]
    public bool IsDefault { get; set; } = false;
}

/// <summary>
/// Uses the command's header and detail types, but under document-style names and without JSON name
/// attributes.
/// </summary>
public class CreateCreditNote {
    public CreditNoteHeader DocumentHeader { get; set; }
    public List<CreditNoteDetail> DocumentDetails { get; set; }
}

/// <summary>
/// Every property is nullable, so a result may hold any mix of an id, a success message and an
/// error message, or none of them.
/// </summary>
public class ApiResult {
    public string? Id { get; set; }
    public string? SuccessMessage { get; set; }
    public string? ErrorMessage { get; set; }
}
