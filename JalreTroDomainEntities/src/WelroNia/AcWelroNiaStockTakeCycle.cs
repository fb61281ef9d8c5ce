/*
 * A stock-take cycle: whether and by whom it was closed, the connection, terminal and location it
 * belongs to, and audit and posting fields. Cycle headers point to it through
 * AcWelroNiaStockTakeCycleID. Four counts are unmapped and exist only in memory.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// A stock-take cycle; AcWelroNiaStockTakeCycleM headers point to it through
/// AcWelroNiaStockTakeCycleID.
/// </summary>
public class AcWelroNiaStockTakeCycle : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaStockTakeCycleID { get; set; }

    public bool IsClosed {  get; set; }
    public string? ClosedBy {  get; set; }
    /// <summary>
    /// ClosedDate is non-nullable, so an open cycle holds DateTime.MinValue there unless set;
    /// IsClosed is the separate flag for the closed state.
    /// </summary>
    public DateTime ClosedDate {  get; set; }

    public string AcWelroNiaConnectionID { get; set; }
    public string AcWelroNiaTerminalID { get; set; }
    public string AcDYMLocationID { get; set; }
    public string? AcDYMCompanyID { get; set; }
    public string? Remark { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public DateTime? PostDate { get; set; }
    public string? PostMID { get; set; }
    public string? ConcurrencyStamp { get; set; }
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalItems { get; set; } = 0;
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalPages { get; set; } = 0;
    /// <summary>
    /// TotalDocuments and TotalQuantity start at 0 and are not loaded from stored columns.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalDocuments { get; set; } = 0;
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalQuantity { get; set; } = 0;
}
