/*
 * Identity user extended with profile fields, status flags, token fields, an optional tenant and
 * the IAuditable fields. The context maps UserRoles, Claims and UserAttachments to UserId as
 * required foreign keys. All three collections start as empty lists, so a freshly built user holds
 * no null collection.
 */
using System;
using System.Collections.Generic;
using JalreTro.Domain.Common.Contracts;
using Microsoft.AspNetCore.Identity;

namespace JalreTro.Domain.Entities.Identity
{
    public class ApplicationUser : IdentityUser, IAuditable, IMayHaveTenant
    {
        public string? Name { get; set; }
        public string? Surname { get; set; }
        /// <summary>
        /// Joins the two parts with one space, then trims: Name "X" with Surname null gives "X",
        /// and both null give an empty string.
        /// </summary>
        public string FullName => $"{Name} {Surname}".Trim();
        public string? JobTitle { get; set; }
        public string? AvatarUri { get; set; }
        public string? AcTellaNexUserGroupID { get; set; }
        public bool IsSuperAdmin { get; set; }
        public bool IsSuspended { get; set; }
        public bool IsApiUser { get; set; }
        public bool IsStatic { get; set; }
        public string? VerificationCode { get; set; }
        public string? RefreshToken { get; set; }
        public DateTime? RefreshTokenTimeSpan { get; set; }

        public Guid? TenantId { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; }
        public string? ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string? DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }

        public virtual ICollection<ApplicationUserRole> UserRoles { get; set; } = new List<ApplicationUserRole>();
        public virtual ICollection<ApplicationUserClaim> Claims { get; set; } = new List<ApplicationUserClaim>();
        public virtual ICollection<ApplicationUserAttachment> UserAttachments { get; set; } = new List<ApplicationUserAttachment>();
    }
}
