/*
 * A stock transfer header: date, status, item count, connection and terminal, AcDYMLocationID and
 * a second location AcDYMLocationToID, and posting fields. Lines carry its ID, and TotalItems and
 * TotalPages are unmapped.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Stock transfer header carrying both AcDYMLocationID and AcDYMLocationToID; its lines point back
/// through AcWelroNiaStockTransferMID.
/// </summary>
public class AcWelroNiaStockTransferM : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaStockTransferMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; }
    public int TotalItem { get; set; } = 0;
    public string AcWelroNiaConnectionID { get; set; }
    public string AcWelroNiaTerminalID { get; set; }
    public string AcDYMLocationID { get; set; }
    /// <summary>
    /// Both location IDs are non-nullable strings with no default, and nothing here requires them
    /// to differ.
    /// </summary>
    public string AcDYMLocationToID { get; set; }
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
    /// Excluded from mapping and starting at 0; TotalItem above is the stored count.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalItems { get; set; } = 0;
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalPages { get; set; } = 0;
}
