/*
 * Defines a menu header that AcTellaNexModuleD entries point to through AcTellaNexModuleHID. It
 * has a label, an icon, a decimal display sequence and a super-admin restriction.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class AcTellaNexModuleH : IAuditable, IConcurrencyStamp
    {
        public string AcTellaNexModuleHID { get; set; } = default!;
        public string? AcTellaNexModuleHDesc { get; set; }
        public string? AcTellaNexModuleHIcon { get; set; }
        public decimal ModuleHDisplaySeq { get; set; } = default!;
        /// <summary>
        /// OnlySuperAdmin starts false, so a new header is not flagged as super-admin only until it
        /// is set.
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
