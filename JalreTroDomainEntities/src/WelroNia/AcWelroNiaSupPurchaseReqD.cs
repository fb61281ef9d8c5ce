/*
 * Plain data row for one item line of a purchase request, with stock, unit, barcode, quantity,
 * remark, audit stamps, a post date and a concurrency stamp.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Row of a purchase request, tied to AcWelroNiaSupPurchaseReqMID. Unlike order rows, it has no
/// price or match fields.
/// </summary>
public class AcWelroNiaSupPurchaseReqD : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSupPurchaseReqDID { get; set; } = null!;
    public string AcWelroNiaSupPurchaseReqMID { get; set; } = null!;
    public int ItemNo { get; set; } = 0;
    public string AcDYMStockID { get; set; } = null!;
    public string AcDYMUOMID { get; set; } = null!;
    public string StockBarcode { get; set; } = null!;
    /// <summary>
    /// Quantity reads and writes this field with no rounding or range check.
    /// </summary>
    private decimal _quantity = 0;
    public decimal Quantity { get => _quantity; set => _quantity = value; }
    public string Remark { get; set; } = null!;
    public string CreatedBy { get; set; } = null!;
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }

    //Extension 

    public DateTime? PostDate { get; set; }
    public string ConcurrencyStamp { get; set; } = null!;
    /// <summary>
    /// ActualCreatedOn is a separate nullable time beside the required CreatedOn; this class sets
    /// neither of them.
    /// </summary>
    public DateTime? ActualCreatedOn { get; set; }
}
