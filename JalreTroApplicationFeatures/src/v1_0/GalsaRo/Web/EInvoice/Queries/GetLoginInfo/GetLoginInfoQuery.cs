/*
 * Carries the tenant, configuration, company and user IDs for a MediatR query that answers with an
 * Envelope of GetLoginInfoResponse, with JSON names fixed by the attributes and an optional
 * prepared EInvoiceRestApiClientManager.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Models;
using System.Text.Json;
using System.Text.Json.Serialization;
using MediatR;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetLoginInfo;

public class GetLoginInfoQuery : IRequest<Envelope<GetLoginInfoResponse>>
{
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }

    [JsonPropertyName("galsaroConfigurationsID")]
    public string GalsaroConfigurationsID { get; set; }

    [JsonPropertyName("companyID")]
    public string CompanyID { get; set; }

    [JsonPropertyName("userID")]
    public string UserID { get; set; }

    [JsonPropertyName("client")]
    public EInvoiceRestApiClientManager? Client { get; set; }
}
