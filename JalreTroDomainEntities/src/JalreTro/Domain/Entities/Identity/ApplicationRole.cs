/*
 * Identity role with two flags, an optional tenant and the IAuditable fields. The context maps
 * UserRoles and RoleClaims to RoleId as required foreign keys. Both collections start as empty
 * lists, so a freshly built role holds no null collection.
 */
using System;
using System.Collections.Generic;
using JalreTro.Domain.Common.Contracts;
using Microsoft.AspNetCore.Identity;

namespace JalreTro.Domain.Entities.Identity
{
    public class ApplicationRole : IdentityRole, IAuditable, IMayHaveTenant
    {
        public bool IsDefault { get; set; }
        public bool IsStatic { get; set; }

        public Guid? TenantId { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; }
        public string? ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string? DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }

        public virtual ICollection<ApplicationUserRole> UserRoles { get; set; } = new List<ApplicationUserRole>();
        public virtual ICollection<ApplicationRoleClaim> RoleClaims { get; set; } = new List<ApplicationRoleClaim>();
    }
}
