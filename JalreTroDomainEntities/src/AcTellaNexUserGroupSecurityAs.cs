/*
 * Records whether a user group is allowed a given right on a given object, scoped by an optional
 * TenantId. The object and right IDs match those paired in AcTellaNexObjectSecurityAs.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class AcTellaNexUserGroupSecurityAs : IAuditable, IConcurrencyStamp
    {
        public string AcTellaNexUserGroupSecurityAsID { get; set; } = default!;
        public string AcTellaNexUserGroupID { get; set; } = default!;
        /// <summary>
        /// The object ID and the right ID are nullable, and default! leaves both null.
        /// </summary>
        public string? AcTellaNexObjectID { get; set; } = default!;
        public string? AcTellaNexObjectSecurityID { get; set; } = default!;
        /// <summary>
        /// IsAllow is a string rather than a bool, and it has no default, so it is null until it is
        /// set.
        /// </summary>
        public string IsAllow { get; set; } = default!;
        public Guid? TenantId { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
