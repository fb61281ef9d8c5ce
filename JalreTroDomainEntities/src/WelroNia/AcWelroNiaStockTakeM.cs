/*
 * A stock take header: date, status, item count, connection, terminal and location, posting
 * fields, and who assigned it, to whom and when. Lines carry its AcWelroNiaStockTakeMID. Four
 * counts, including pending and verified totals, are unmapped.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Stock take header; detail lines carry its AcWelroNiaStockTakeMID.
/// </summary>
public class AcWelroNiaStockTakeM : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaStockTakeMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; }
    public int TotalItem { get; set; } = 0;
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
    /// <summary>
    /// All three assignment fields are nullable, so an unassigned header holds null in each.
    /// </summary>
    public string? AssignedBy { get; set; }
    public string? AssignedTo { get; set; }
    public DateTime? AssignedOn { get; set; }
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalItems { get; set; } = 0;
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalPages { get; set; } = 0;
    /// <summary>
    /// TotalPendingItem and TotalVerifiedItem are not stored and start at 0; they stay 0 unless set
    /// in memory.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalPendingItem { get; set; } = 0;
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalVerifiedItem { get; set; } = 0;
}
