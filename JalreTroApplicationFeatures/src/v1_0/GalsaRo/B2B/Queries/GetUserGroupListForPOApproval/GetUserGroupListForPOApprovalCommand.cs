/*
 * The MediatR request handled by GetUserGroupListForPOApprovalCommandHandler: the tenant and
 * configuration IDs select a configuration row, and each department's NodeLevel decides whether
 * its parent is added or its user groups are fetched.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.AppResources;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetUserGroupListForPOApproval;
public class GetUserGroupListForPOApprovalCommand : IRequest<Envelope<GetUserGroupListForPOApprovalResponse>>
{
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }
    [JsonPropertyName("galsaroConfigurationsID")]
    public string GalsaroConfigurationsID { get; set; }

    [JsonPropertyName("departmentList")]
    public List<DepartmentInfo> departmentList { get; set; }

}
