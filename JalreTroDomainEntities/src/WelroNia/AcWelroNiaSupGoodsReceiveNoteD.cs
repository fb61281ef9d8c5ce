/*
 * Plain data row for one item line of a goods receive note. It carries stock, unit, barcode, unit
 * price, quantity and an IsFOC flag, plus audit stamps, a post date, match fields and a
 * concurrency stamp, and holds no logic.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Row of a goods receive note, tied to AcWelroNiaSupGoodsReceiveNoteM through
/// AcWelroNiaSupGoodsReceiveNoteMID.
/// </summary>
public class AcWelroNiaSupGoodsReceiveNoteD : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSupGoodsReceiveNoteDID { get; set; } = null!;
    public string AcWelroNiaSupGoodsReceiveNoteMID { get; set; } = null!;
    public bool IsFOC { get; set; } = false;
    public int ItemNo { get; set; } = 0;
    public string AcDYMStockID { get; set; } = null!;
    public string AcDYMUOMID { get; set; } = null!;
    public string StockBarcode { get; set; } = null!;
    /// <summary>
    /// UnitPrice and Quantity only wrap their decimal fields. No line amount is computed here, and
    /// setting IsFOC does not zero the price.
    /// </summary>
    private decimal _unitPrice = 0;
    public decimal UnitPrice { get => _unitPrice; set => _unitPrice = value; }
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
    /// <summary>
    /// MatchDocumentNo and MatchType start as null, IsMatch as false and MatchItemNo as 0; each is
    /// set on its own, and nothing here ties them together.
    /// </summary>
    public string? MatchDocumentNo { get; set; } = null;
    public string? MatchType { get; set; } = null;
    public bool IsMatch { get; set; } = false;
    public int MatchItemNo { get; set; } = 0;
    public string ConcurrencyStamp { get; set; } = null!;
}
