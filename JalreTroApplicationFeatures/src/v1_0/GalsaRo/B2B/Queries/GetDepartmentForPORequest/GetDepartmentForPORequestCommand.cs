/*
 * Request body for the purchase-order department lookup. The tenant and configuration IDs pick the
 * external database, the vendor code picks the departments, and departmentListString limits which
 * child departments come back.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetDepartmentForPORequest;

public class GetDepartmentForPORequestCommand : IRequest<Envelope<GetDepartmentForPORequestResponse>>
{
    [JsonPropertyName("erpTenantID")]
    public string? ERPTenantID { get; set; }

    [JsonPropertyName("galsaroConfigurationsID")]
    public string? GalsaroConfigurationsID { get; set; }

    [JsonPropertyName("vendorCode")]
    public string? VendorCode { get; set; }

    [JsonPropertyName("departmentListString")]
    public string? departmentListString { get; set; }

}
