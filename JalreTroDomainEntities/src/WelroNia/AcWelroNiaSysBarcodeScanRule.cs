/*
 * One barcode scan rule per row, tied to a connection. It holds the text to skip, start and end
 * flags, an active flag, and audit and concurrency stamps, with no matching logic.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// The key is AcWelroNiaBarcodeScanRuleID, without the "Sys" that appears in the class name.
/// </summary>
public class AcWelroNiaSysBarcodeScanRule : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaBarcodeScanRuleID { get; set; } = null!;
    public string AcWelroNiaConnectionID { get; set; } = null!;
    public string SkipString { get; set; } = null!;
    /// <summary>
    /// IsSkipStart and IsSkipEnd are independent, and nothing here stops both being true or both
    /// false.
    /// </summary>
    public bool IsSkipStart { get; set; }
    public bool IsSkipEnd { get; set; }
    public bool IsActive { get; set; }
    public string CreatedBy { get; set; } = null!;
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public string ConcurrencyStamp { get; set; } = null!;
}
