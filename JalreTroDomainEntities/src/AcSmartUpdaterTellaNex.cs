using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    /// <summary>
    /// One update script tracked for the ERP database itself. It has the same shape as
    /// AcSmartUpdaterGalsaro but no configuration link and no Remarks.
    /// </summary>
    public class AcSmartUpdaterTellaNex
    {
        public int ID { get; set; } = default!;
        public string? ProductName { get; set; }
        public string? ProductVersion { get; set; }
        public string? ProductBuild { get; set; }
        public int ScriptSeq { get; set; } = default!;
        public string? ScriptFileName { get; set; }
        public string? IsScriptRun { get; set; }
        public int ScriptRunCount { get; set; } = default!;
        public string? IsScriptRunHasError { get; set; }
        public DateTime? ScriptRunDate { get; set; } = default!;
        public string? ErrorLog { get; set; }
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
