/*
 * Header record for a goods return note, with supplier, term, currency and rate, location,
 * company, status, posting data and an approval-pending flag. Rows link back through
 * AcWelroNiaSupGoodsReturnNoteMID. It holds data only, and two paging counts are kept out of the
 * database.
 */
using System.ComponentModel.DataAnnotations.Schema;
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Header of a goods return note. Its rows carry this AcWelroNiaSupGoodsReturnNoteMID.
/// </summary>
public class AcWelroNiaSupGoodsReturnNoteM : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSupGoodsReturnNoteMID { get; set; } = null!;
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; } //0 - Posted , 1 - Draft , 2 - Void
    public int TotalItem { get; set; } = 0;
    /// <summary>
    /// This flag is a nullable string, not a bool, and defaults to "N", so code reading it has to
    /// compare text and allow for null.
    /// </summary>
    public string? IsConsignmentINStockOnly { get; set; } = "N";
    public string AcWelroNiaConnectionID { get; set; } = null!;
    public string AcWelroNiaTerminalID { get; set; } = null!;
    public string AcDYMSupplierID { get; set; } = null!;
    public string AcDYMTermID { get; set; } = null!;
    public string AcDYMCurrencyID { get; set; } = null!;
    private decimal _acDYMCurrencyRate = 0;
    public decimal AcDYMCurrencyRate { get => _acDYMCurrencyRate; set => _acDYMCurrencyRate = value; }
    public string AcDYMLocationID { get; set; } = null!;
    public string AcDYMCompanyID { get; set; } = null!;
    public string Remark { get; set; } = null!;
    public string CreatedBy { get; set; } = null!;
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public DateTime? PostDate { get; set; }
    public string? PostMID { get; set; }
    public string ConcurrencyStamp { get; set; } = null!;

    //Extension
    public bool IsPendingApproval { get; set; } = false;
    public string AcDYMStockDepartmentID { get; set; } = "NA_LEVEL2"; //[No apply - Level 2]
    [NotMapped]
    public int TotalItems { get; set; } = 0;
    /// <summary>
    /// TotalItems and TotalPages are both NotMapped; TotalItems is not the stored TotalItem.
    /// </summary>
    [NotMapped]
    public int TotalPages { get; set; } = 0;
}
