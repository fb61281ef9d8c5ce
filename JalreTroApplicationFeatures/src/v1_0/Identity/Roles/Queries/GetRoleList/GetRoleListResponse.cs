using JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRoles;

namespace JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRoleList
{
    public class GetRoleListResponse
    {
        /// <summary>
        /// Every role, sorted by name, unpaged.
        /// </summary>
        public List<RoleItem> Roles { get; set; } = new List<RoleItem>();
    }
}
