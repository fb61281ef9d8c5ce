/*
 * Holds the user groups collected for the requested level-1 departments.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetUserGroupListForPOApproval;
public class GetUserGroupListForPOApprovalResponse
{
    public List<UserGroupInfo> userGroupList { get; set; }
}
