/*
 * Holds a string key and a description for one object module, with audit and concurrency stamp
 * fields.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    /// <summary>
    /// Lookup of object modules, referenced by AcTellaNexObject.AcTellaNexObjectModuleID.
    /// </summary>
    public class AcTellaNexObjectModule : IAuditable, IConcurrencyStamp
    {
        /// <summary>
        /// The key is a non-nullable string, but it is null after construction because default!
        /// only suppresses the nullable warning.
        /// </summary>
        public string AcTellaNexObjectModuleID { get; set; } = default!;
        public string? AcTellaNexObjectModuleDesc { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
