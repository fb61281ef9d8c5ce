/*
 * Edit-form view of a user group, holding its identity, description, flags and the audit fields
 * from the base DTO. MapFromEntity turns the entity's single-character text flags into booleans
 * and copies the other values as they are.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupForEdit
{
    public class GetUserGroupForEditResponse : AuditableDto
    {
        public string Id { get; set; }

        public string Desc { get; set; }

        public bool EnablePortalLogin { get; set; }

        public bool IsStatic { get; set; }

        public bool IsDefault { get; set; }

        public string ConcurrencyStamp { get; set; }

        /// <summary>
        /// A flag becomes true only when the stored value is exactly "Y". "N", lowercase "y", null
        /// or any other value maps to false.
        /// </summary>
        public static GetUserGroupForEditResponse MapFromEntity(AcTellaNexUserGroup userGroup) =>
            new GetUserGroupForEditResponse()
            {
                Id = userGroup.AcTellaNexUserGroupID,
                Desc = userGroup.AcTellaNexUserGroupDesc,
                EnablePortalLogin = userGroup.EnablePortalLogin == "Y",
                IsStatic = userGroup.IsStatic == "Y",
                ConcurrencyStamp = userGroup.ConcurrencyStamp,
                CreatedOn = userGroup.CreatedOn,
                CreatedBy = userGroup.CreatedBy,
                ModifiedOn = userGroup.ModifiedOn,
                ModifiedBy = userGroup.ModifiedBy
            };
    }
}
