/*
 * Describes one menu entry: its label, link target, page and icon, the security object it maps to,
 * a display sequence and a super-admin restriction.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    /// <summary>
    /// Menu entry under a menu header, found through AcTellaNexModuleHID. An entry can also sit
    /// under another entry through AcTellaNexModuleDIDParentID.
    /// </summary>
    public class AcTellaNexModuleD : IAuditable, IConcurrencyStamp
    {
        public string AcTellaNexModuleDID { get; set; } = default!;
        public string? AcTellaNexModuleDDesc { get; set; }
        /// <summary>
        /// The header ID and the parent entry ID are both nullable, and either can be left null.
        /// </summary>
        public string? AcTellaNexModuleHID { get; set; }
        public string? AcTellaNexModuleDHref { get; set; }
        public string? AcTellaNexModuleDPage { get; set; }
        public string? AcTellaNexModuleDIcon { get; set; }
        public string? AcTellaNexModuleDIDParentID { get; set; }
        /// <summary>
        /// This ties the entry to an AcTellaNexObject. Rights on that object are paired with it
        /// through AcTellaNexObjectSecurityAs.
        /// </summary>
        public string? AcTellaNexObjectID { get; set; }
        /// <summary>
        /// The sequence is a decimal, so a value such as 1.5 can fall between 1 and 2.
        /// </summary>
        public decimal ModuleDDisplaySeq { get; set; } = default!;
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
