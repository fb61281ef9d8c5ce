/*
 * Plain data row for one item line of a stock transit. It holds stock, unit, barcode, quantity and
 * remark, with creation, change and deletion stamps, a post date, match fields and a concurrency
 * stamp. It implements IAuditable and IConcurrencyStamp and has no logic of its own.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Row of a stock transit, tied to AcWelroNiaStockTransitM through AcWelroNiaStockTransitMID.
/// </summary>
public class AcWelroNiaStockTransitD : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaStockTransitDID { get; set; } = null!;
    public string AcWelroNiaStockTransitMID { get; set; } = null!;
    public int ItemNo { get; set; } = 0;
    public string AcDYMStockID { get; set; } = null!;
    public string AcDYMUOMID { get; set; } = null!;
    public string StockBarcode { get; set; } = null!;
    /// <summary>
    /// Quantity just reads and writes this field with no rounding or range check, so zero or
    /// negative values are kept as given.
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
    public string? MatchDocumentNo { get; set; } = null;
    public string? MatchType { get; set; } = null;
    public bool IsMatch { get; set; } = false;
    public int MatchItemNo { get; set; } = 0;
    public string ConcurrencyStamp { get; set; } = null!;
    /// <summary>
    /// ActualCreatedOn is a separate nullable time beside the required CreatedOn; this class sets
    /// neither of them.
    /// </summary>
    public DateTime? ActualCreatedOn { get; set; }
}
