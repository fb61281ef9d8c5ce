/*
 * Plain data row for one item line of a goods return note: stock, unit, barcode, quantity and
 * remark. It also carries creation, change and deletion stamps, a post date, match fields and a
 * concurrency stamp. Unlike the goods receive note row, it has no unit price.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Row of a goods return note, tied to AcWelroNiaSupGoodsReturnNoteM through
/// AcWelroNiaSupGoodsReturnNoteMID.
/// </summary>
public class AcWelroNiaSupGoodsReturnNoteD : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSupGoodsReturnNoteDID { get; set; } = null!;
    public string AcWelroNiaSupGoodsReturnNoteMID { get; set; } = null!;
    public int ItemNo { get; set; } = 0;
    public string AcDYMStockID { get; set; } = null!;
    public string AcDYMUOMID { get; set; } = null!;
    public string StockBarcode { get; set; } = null!;
    /// <summary>
    /// Quantity passes straight through to this field with no rounding or range check, so the sign
    /// and size of a returned amount are whatever the caller sets.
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
}
