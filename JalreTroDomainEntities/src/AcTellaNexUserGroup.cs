/*
 * Defines a user group that can belong to a tenant through IMayHaveTenant, with Y/N string flags
 * for active state, portal login and whether the group is static.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class AcTellaNexUserGroup : IAuditable, IConcurrencyStamp, IMayHaveTenant
    {
        public string AcTellaNexUserGroupID { get; set; } = default!;
        public string? AcTellaNexUserGroupDesc { get; set; }
        /// <summary>
        /// When TenantId is null, the group has no tenant.
        /// </summary>
        public Guid? TenantId { get; set; }
        public string IsActive { get; set; } = default!;
        /// <summary>
        /// EnablePortalLogin starts as "Y" and IsStatic starts as "N". IsActive has no default and
        /// is null until it is set.
        /// </summary>
        public string EnablePortalLogin { get; set; } = "Y";
        public string IsStatic { get; set; } = "N";

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
