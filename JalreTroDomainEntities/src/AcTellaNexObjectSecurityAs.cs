/*
 * Pairs an AcTellaNexObjectID with an AcTellaNexObjectSecurityID to list which rights apply to
 * which object, and can mark the pair as super-admin only.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class AcTellaNexObjectSecurityAs : IAuditable, IConcurrencyStamp
    {
        public string AcTellaNexObjectSecurityAsID { get; set; } = default!;
        public string? AcTellaNexObjectID { get; set; }
        public string? AcTellaNexObjectSecurityID { get; set; }
        /// <summary>
        /// OnlySuperAdmin starts false, so a new pairing is not flagged as super-admin only until
        /// it is set.
        /// </summary>
        public bool OnlySuperAdmin { get; set; } = default!;

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
