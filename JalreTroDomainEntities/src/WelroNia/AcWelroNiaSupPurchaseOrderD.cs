/*
 * Plain data row for one item line of a supplier purchase order. It holds stock, unit, location,
 * barcode, quantity, unit price, audit stamps, a post date, match fields and a concurrency stamp.
 * Of the rows that carry a stock ID, it is the only one that names its own location.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Row of a supplier purchase order, tied to its header through AcWelroNiaSupPurchaseOrderMID.
/// </summary>
public class AcWelroNiaSupPurchaseOrderD : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSupPurchaseOrderDID { get; set; } = null!;
    public string AcWelroNiaSupPurchaseOrderMID { get; set; } = null!;
    public int ItemNo { get; set; } = 0;
    public string AcDYMStockID { get; set; } = null!;
    public string AcDYMUOMID { get; set; } = null!;
    public string AcDYMLocationID { get; set; } = null!;
    public string StockBarcode { get; set; } = null!;
    private decimal _quantity = 0;
    public decimal Quantity { get => _quantity; set => _quantity = value; }
    /// <summary>
    /// IsMatch sits here among the item fields, apart from the other match fields further down.
    /// </summary>
    public bool IsMatch { get; set; } = false;
    public string Remark { get; set; } = null!;
    public string CreatedBy { get; set; } = null!;
    public DateTime CreatedOn { get; set; }
    public string ModifiedBy { get; set; } = null!;
    public DateTime? ModifiedOn { get; set; }
    public string DeletedBy { get; set; } = null!;
    public DateTime? DeletedOn { get; set; }

    //Extension 

    public DateTime? PostDate { get; set; }
    public string? MatchDocumentNo { get; set; } = null;
    public string? MatchType { get; set; } = null;
    public int MatchItemNo { get; set; } = 0;
    public string ConcurrencyStamp { get; set; } = null!;

    /// <summary>
    /// UnitPrice and Quantity both pass straight to their fields. No line total is worked out here,
    /// so any product of the two is left to callers.
    /// </summary>
    private decimal _unitPrice = 0;
    public decimal UnitPrice { get => _unitPrice; set => _unitPrice = value; }
}
