/*
 * Response wrapping one page of user group rows for the groups grid.
 */
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroups
{
    public class GetUserGroupsResponse
    {
        public PagedList<UserGroupItem> UserGroups { get; set; }
    }
}
