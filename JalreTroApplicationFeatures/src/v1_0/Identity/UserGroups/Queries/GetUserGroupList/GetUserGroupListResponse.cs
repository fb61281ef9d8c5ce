/*
 * Response carrying the list of user groups returned by the user-group list query.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupList
{
    public class GetUserGroupListResponse
    {
        public List<UserGroup> UserGroupList { get; set; }
    }
}
