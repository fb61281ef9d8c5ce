using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    /// <summary>
    /// One update script tracked per Galsaro configuration. It has no audit fields and does not
    /// declare IConcurrencyStamp, though it has a ConcurrencyStamp property.
    /// </summary>
    public class AcSmartUpdaterGalsaro
    {
        public int ID { get; set; } = default!;
        public string AcGalsaroConfigurationID { get; set; } = default!;
        public string? ProductName { get; set; }
        public string? ProductVersion { get; set; }
        public string? ProductBuild { get; set; }
        /// <summary>
        /// ScriptSeq gives the run order of the scripts.
        /// </summary>
        public int ScriptSeq { get; set; } = default!;
        public string? ScriptFileName { get; set; }
        /// <summary>
        /// The run state is kept as text flags, plus a count of attempts and the last error text.
        /// </summary>
        public string? IsScriptRun { get; set; }
        public int ScriptRunCount { get; set; } = default!;
        public string? IsScriptRunHasError { get; set; }
        public DateTime? ScriptRunDate { get; set; } = default!;
        public string? ErrorLog { get; set; }
        public string? Remarks { get; set; }
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
