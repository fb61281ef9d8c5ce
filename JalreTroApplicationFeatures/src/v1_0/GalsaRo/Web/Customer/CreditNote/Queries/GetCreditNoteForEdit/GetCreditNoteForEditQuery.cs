/*
 * MediatR request naming a tenant, a configuration and a credit note by string IDs read from
 * camel-case JSON fields, answered with an Envelope of GetCreditNoteForEditResponse.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Queries.GetInvoiceForEdit;
using System.Text.Json.Serialization;
using MediatR;
using Dapper;
using Microsoft.Data.SqlClient;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Queries.GetCreditNoteForEdit;
public class GetCreditNoteForEditQuery : IRequest<Envelope<GetCreditNoteForEditResponse>>
{
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }

    [JsonPropertyName("galsaroConfigurationsID")]
    public string GalsaroConfigurationsID { get; set; }
    [JsonPropertyName("acCusCreditNoteMID")]
    public string AcCusCreditNoteMID { get; set; }
}
