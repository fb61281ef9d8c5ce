/*
 * Describes one system release by version and build strings and two flags, with the usual audit
 * and concurrency stamp fields.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    /// <summary>
    /// System version record, including which Galsaro version it is compatible with.
    /// </summary>
    public class AcSystemTellaNex : IAuditable, IConcurrencyStamp
    {
        public int ID { get; set; } = default!;
        public string? SystemDesc { get; set; }
        /// <summary>
        /// The version, the build number and the compatible Galsaro version are all free strings,
        /// and nothing here parses or compares them.
        /// </summary>
        public string? SystemVersion { get; set; }
        public string? SystemBuildNumber { get; set; }
        public string? GalsaroCompatibleVersion { get; set; }
        public bool IsUpdatedLatestVersion { get; set; } = default!;
        /// <summary>
        /// Both flags start false, so a new record is marked as neither up to date nor a sandbox.
        /// </summary>
        public bool IsSandbox { get; set; } = default!;


        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
