/*
 * A list-row model for users that copies an ApplicationUser's identity, name, job and status
 * fields plus audit data through one static mapping method, with no lookups or calculations.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1_0.Identity.Users.Queries.GetUsers
{
    /// <summary>
    /// The audit properties come from AuditableDto, and MapFromEntity sets all four.
    /// </summary>
    public class UserItem : AuditableDto
    {
        public string Id { get; set; }
        public string? UserName { get; set; }
        public string? Email { get; set; }
        public string? Name { get; set; }
        public string? Surname { get; set; }
        /// <summary>
        /// Copied from the entity's FullName, not built here from Name and Surname.
        /// </summary>
        public string FullName { get; set; }
        public string? JobTitle { get; set; }
        /// <summary>
        /// Kept as a string, copied as-is, and may be null.
        /// </summary>
        public string? AcTellaNexUserGroupID { get; set; }
        public bool IsSuperAdmin { get; set; }
        public bool IsSuspended { get; set; }
        public bool IsApiUser { get; set; }
        public bool IsStatic { get; set; }

        /// <summary>
        /// Copies user fields and audit data into the list item.
        /// </summary>
        public static UserItem MapFromEntity(ApplicationUser applicationUser)
        {
            // A one-to-one copy: a null entity field stays null in the item, and nothing is
            // trimmed or formatted.
            return new UserItem
            {
                Id = applicationUser.Id,
                UserName = applicationUser.UserName,
                Email = applicationUser.Email,
                Name = applicationUser.Name,
                Surname = applicationUser.Surname,
                FullName = applicationUser.FullName,
                JobTitle = applicationUser.JobTitle,
                AcTellaNexUserGroupID = applicationUser.AcTellaNexUserGroupID,
                IsSuperAdmin = applicationUser.IsSuperAdmin,
                IsSuspended = applicationUser.IsSuspended,
                IsApiUser = applicationUser.IsApiUser,
                IsStatic = applicationUser.IsStatic,
                CreatedOn = applicationUser.CreatedOn,
                CreatedBy = applicationUser.CreatedBy,
                ModifiedOn = applicationUser.ModifiedOn,
                ModifiedBy = applicationUser.ModifiedBy
            };
        }
    }
}
