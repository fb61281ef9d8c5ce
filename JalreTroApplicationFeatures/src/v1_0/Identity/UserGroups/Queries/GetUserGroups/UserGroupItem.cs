/*
 * Row model for the user groups grid, holding the group id and name, the static flag, a delete
 * lock and audit fields. MapFromEntity builds it from a group entity and asks the user manager
 * whether any user is assigned to the group.
 */
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System.Linq;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroups
{
    public class UserGroupItem : AuditableDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool Checked { get; set; }

        public bool IsNotAllowDelete { get; set; }

        public bool IsStatic { get; set; }

        /// <summary>
        /// IsNotAllowDelete is true only when the group is static and at least one user belongs to
        /// it. A static group with no users, or any group that is not static, maps to false.
        /// </summary>
        public static UserGroupItem MapFromEntity(AcTellaNexUserGroup applicationUserGroup, ApplicationUserManager userManager) =>
            new UserGroupItem()
            {
                Id = applicationUserGroup.AcTellaNexUserGroupID,
                Name = applicationUserGroup.AcTellaNexUserGroupDesc,
                IsNotAllowDelete = userManager.Users.Any(u => u.AcTellaNexUserGroupID == applicationUserGroup.AcTellaNexUserGroupID) && applicationUserGroup.IsStatic == "Y",
                IsStatic = applicationUserGroup.IsStatic == "Y",
                CreatedOn = applicationUserGroup.CreatedOn,
                CreatedBy = applicationUserGroup.CreatedBy,
                ModifiedOn = applicationUserGroup.ModifiedOn,
                ModifiedBy = applicationUserGroup.ModifiedBy
            };
    }
}
