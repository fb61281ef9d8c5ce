/*
 * Plain data row for one line of a goods receive record. It holds a purchase order reference,
 * supplier delivery and invoice details, priced totals with a currency rate, a location, audit
 * stamps and match fields. Unlike the other row types here, it has no stock, unit or quantity.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

public class AcWelroNiaSupGoodsReceiveRecordD : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSupGoodsReceiveRecordDID { get; set; } = null!;
    public string AcWelroNiaSupGoodsReceiveRecordMID { get; set; } = null!;
    public string AcDYMPurchaseOrderMID { get; set; } = null!;
    public int ItemNo { get; set; } = 0;
    public string? SupplierDONumber { get; set; }
    public string? SupplierInvoiceNumber { get; set; }
    public DateTime? SupplierInvoiceDate { get; set; }
    /// <summary>
    /// The three amounts are stored side by side. Nothing here derives ItemLocalTotalPriceWithGST
    /// from ItemTotalPriceWithGST and ItemCurrencyRate, so changing one leaves the others as they
    /// were.
    /// </summary>
    private decimal _itemTotalPriceWithGST = 0;
    public decimal ItemTotalPriceWithGST { get => _itemTotalPriceWithGST; set => _itemTotalPriceWithGST = value; }
    private decimal _itemCurrencyRate = 0;
    public decimal ItemCurrencyRate { get => _itemCurrencyRate; set => _itemCurrencyRate = value; }
    private decimal _itemLocalTotalPriceWithGST = 0;
    public decimal ItemLocalTotalPriceWithGST { get => _itemLocalTotalPriceWithGST; set => _itemLocalTotalPriceWithGST = value; }
    public bool IsMatch { get; set; } = false;
    public string AcDYMLocationID { get; set; } = null!;
    public string Remark { get; set; } = null!;
    public string CreatedBy { get; set; } = null!;
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public DateTime? PostDate { get; set; }
    public string? MatchDocumentNo { get; set; } = null;
    public string? MatchType { get; set; } = null;
    public string ConcurrencyStamp { get; set; } = null!;
}
