/*
 * Holds one detail line of a supplier purchase order awaiting approval. The line carries the stock
 * item, its unit of measure, tax and account codes, and every amount twice: once as Item* values
 * and once as matching Request* values, each split again into with- and without-GST and
 * local-currency forms. AddFOCStock turns a given line into a free-of-charge line by taking its
 * FOC figure as the quantity and zeroing every price, discount, tax and total in both sets. Clone
 * gives a separate copy, so a line can be duplicated and the copy passed to AddFOCStock while the
 * source keeps its amounts.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Commands.CreatePORequest;
public class AcApprovalSupPurchaseOrderD
{
    public string AcApprovalSupPurchaseOrderDID { get; set; }
    public string AcApprovalSupPurchaseOrderMID { get; set; }
    public int ItemNo { get; set; }
    public decimal ItemDisplaySeq { get; set; }

    public string AcCompanyID { get; set; }
    public string AcStockID { get; set; }
    public string AcStockUOMID { get; set; }
    public decimal StockUOMRate { get; set; }
    /// <summary>
    /// Free-of-charge quantity. AddFOCStock copies it into both ItemQuantity and
    /// RequestItemQuantity, so a FOC of 0 yields a line with zero quantity.
    /// </summary>
    public decimal FOC { get; set; }
    public string AcTaxID { get; set; }
    public string AcTariffID { get; set; }
    public string StockBarcode { get; set; }
    public string ItemRemark1 { get; set; }
    public string ItemRemark2 { get; set; }
    public string ItemRemark3 { get; set; }
    public decimal ItemUnitPrice { get; set; }
    public decimal ItemQuantity { get; set; }
    public decimal ItemGrossTotal { get; set; }
    public string ItemDiscountType { get; set; }
    public decimal ItemDiscountAmount { get; set; }
    public string ItemTaxInput { get; set; }
    public decimal ItemTaxAmount { get; set; }
    public decimal ItemTotalPrice { get; set; }
    public decimal ItemCurrencyRate { get; set; }
    public decimal ItemLocalGrossTotal { get; set; }
    public decimal ItemLocalDiscountAmount { get; set; }
    public decimal ItemLocalTaxAmount { get; set; }
    public decimal ItemLocalTotalPrice { get; set; }
    public string MatchIsActive { get; set; }
    public string MatchType { get; set; }
    public string MatchDocumentNo { get; set; }
    public int MatchItemNo { get; set; }
    public string SupplierSKU { get; set; }
    public string ItemIsGSTInclusive { get; set; }
    public string ItemIsCapitalGoods { get; set; }
    public decimal ItemGSTPercent { get; set; }
    public decimal ItemUnitPriceInput { get; set; }
    public decimal ItemUnitPriceWithGST { get; set; }
    public decimal ItemUnitPriceWithoutGST { get; set; }
    public decimal ItemGrossTotalWithGST { get; set; }
    public decimal ItemGrossTotalWithoutGST { get; set; }
    public decimal ItemDiscountAmountWithGST { get; set; }
    public decimal ItemDiscountAmountWithoutGST { get; set; }
    public decimal ItemTotalPriceWithGST { get; set; }
    public decimal ItemTotalPriceWithoutGST { get; set; }
    public decimal ItemGSTAmount { get; set; }
    public decimal ItemLocalGSTAmount { get; set; }
    public decimal ItemLocalGrossTotalWithGST { get; set; }
    public decimal ItemLocalGrossTotalWithoutGST { get; set; }
    public decimal ItemLocalDiscountAmountWithGST { get; set; }
    public decimal ItemLocalDiscountAmountWithoutGST { get; set; }
    public decimal ItemLocalTotalPriceWithGST { get; set; }
    public decimal ItemLocalTotalPriceWithoutGST { get; set; }
    public string AccountNoItem { get; set; }
    public string AccountNoGST { get; set; }
    public string AcAccountDepartmentID { get; set; }
    public string AcAccountJobID { get; set; }
    /// <summary>
    /// The Request* fields mirror the Item* amounts above one for one. AddFOCStock clears both sets
    /// together, so a change to how one set is handled there should be matched in the other.
    /// </summary>
    public decimal RequestItemUnitPrice { get; set; }
    public decimal RequestItemQuantity { get; set; }
    public decimal RequestItemGrossTotal { get; set; }
    public string RequestItemDiscountType { get; set; }
    public decimal RequestItemDiscountAmount { get; set; }
    public string RequestItemTaxInput { get; set; }
    public decimal RequestItemTaxAmount { get; set; }
    public decimal RequestItemTotalPrice { get; set; }
    public decimal RequestItemLocalGrossTotal { get; set; }
    public decimal RequestItemLocalDiscountAmount { get; set; }
    public decimal RequestItemLocalTaxAmount { get; set; }
    public decimal RequestItemLocalTotalPrice { get; set; }
    public string RequestItemIsGSTInclusive { get; set; }
    public decimal RequestItemGSTPercent { get; set; }
    public decimal RequestItemUnitPriceInput { get; set; }
    public decimal RequestItemUnitPriceWithGST { get; set; }
    public decimal RequestItemUnitPriceWithoutGST { get; set; }
    public decimal RequestItemGrossTotalWithGST { get; set; }
    public decimal RequestItemGrossTotalWithoutGST { get; set; }
    public decimal RequestItemDiscountAmountWithGST { get; set; }
    public decimal RequestItemDiscountAmountWithoutGST { get; set; }
    public decimal RequestItemTotalPriceWithGST { get; set; }
    public decimal RequestItemTotalPriceWithoutGST { get; set; }
    public decimal RequestItemGSTAmount { get; set; }
    public decimal RequestItemLocalGSTAmount { get; set; }
    public decimal RequestItemLocalGrossTotalWithGST { get; set; }
    public decimal RequestItemLocalGrossTotalWithoutGST { get; set; }
    public decimal RequestItemLocalDiscountAmountWithGST { get; set; }
    public decimal RequestItemLocalDiscountAmountWithoutGST { get; set; }
    public decimal RequestItemLocalTotalPriceWithGST { get; set; }
    public decimal RequestItemLocalTotalPriceWithoutGST { get; set; }
    public string ItemApprovalStatus { get; set; }
    public string ItemApprovalPerformedBy { get; set; }
    public DateTime ItemApprovalPerformedDate { get; set; }
    public string ItemApprovalRemark { get; set; }
    public int Stamp { get; set; }
    public string AcLocationID { get; set; }
    public string AcStockDepartmentID { get; set; }
    public string AcRootStockDepartmentID { get; set; }
    public string CreateBy { get; set; }
    public DateTime CreateDate { get; set; }
    public string EditBy { get; set; }
    public DateTime EditDate { get; set; }
    /// <summary>
    /// Works on the detail argument, not on this instance, and changes it in place. Nothing is
    /// awaited, so the body runs synchronously and the task is already complete on return. A null
    /// detail gives a faulted task holding a NullReferenceException, instead of throwing at the
    /// call. Example: FOC 2, ItemQuantity 10, ItemUnitPrice 5.50 and ItemTotalPrice 55 become
    /// ItemQuantity 2 and RequestItemQuantity 2, with every price, discount, tax, GST and total set
    /// to 0 in both currencies.
    /// </summary>
    public async Task<AcApprovalSupPurchaseOrderD> AddFOCStock(AcApprovalSupPurchaseOrderD detail)
    {

        // Both quantity fields take the FOC value; they are the only amounts here that are not set
        // to 0.
        detail.ItemQuantity = detail.FOC;
        detail.RequestItemQuantity = detail.FOC;
        // Fields missing from this list keep their values, among them ItemCurrencyRate,
        // ItemGSTPercent, RequestItemGSTPercent, the tax, tariff and account codes, the discount
        // types, the tax inputs and the GST flags.
        detail.ItemUnitPrice = 0;
        detail.ItemUnitPriceInput = 0;
        detail.ItemUnitPriceWithGST = 0;
        detail.ItemUnitPriceWithoutGST = 0;
        detail.ItemGrossTotal = 0;
        detail.ItemGrossTotalWithGST = 0;
        detail.ItemGrossTotalWithoutGST = 0;
        detail.ItemDiscountAmount = 0;
        detail.ItemDiscountAmountWithGST = 0;
        detail.ItemDiscountAmountWithoutGST = 0;
        detail.ItemTotalPrice = 0;
        detail.ItemTotalPriceWithoutGST = 0;
        detail.ItemTotalPriceWithGST = 0;
        detail.ItemGSTAmount = 0;
        detail.ItemTaxAmount = 0;
        detail.ItemLocalGrossTotal = 0;
        detail.ItemLocalDiscountAmount = 0;
        detail.ItemLocalTaxAmount = 0;
        detail.ItemLocalTotalPrice = 0;
        detail.ItemLocalGSTAmount = 0;
        detail.ItemLocalGrossTotalWithGST = 0;
        detail.ItemLocalGrossTotalWithoutGST = 0;
        detail.ItemLocalDiscountAmountWithGST = 0;
        detail.ItemLocalDiscountAmountWithoutGST = 0;
        detail.ItemLocalTotalPriceWithGST = 0;
        detail.ItemLocalTotalPriceWithoutGST = 0;
        // The request-side amounts are cleared the same way, so the Request* set never keeps a
        // price that the Item* set has dropped.
        detail.RequestItemUnitPrice = 0;
        detail.RequestItemGrossTotal = 0;
        detail.RequestItemDiscountAmount = 0;
        detail.RequestItemTaxAmount = 0;
        detail.RequestItemTotalPrice = 0;
        detail.RequestItemLocalGrossTotal = 0;
        detail.RequestItemLocalDiscountAmount = 0;
        detail.RequestItemLocalTaxAmount = 0;
        detail.RequestItemLocalTotalPrice = 0;
        detail.RequestItemUnitPriceInput = 0;
        detail.RequestItemUnitPriceWithGST = 0;
        detail.RequestItemUnitPriceWithoutGST = 0;
        detail.RequestItemGrossTotalWithGST = 0;
        detail.RequestItemGrossTotalWithoutGST = 0;
        detail.RequestItemDiscountAmountWithGST = 0;
        detail.RequestItemDiscountAmountWithoutGST = 0;
        detail.RequestItemTotalPriceWithGST = 0;
        detail.RequestItemTotalPriceWithoutGST = 0;
        detail.RequestItemGSTAmount = 0;
        detail.RequestItemLocalGSTAmount = 0;
        detail.RequestItemLocalGrossTotalWithGST = 0;
        detail.RequestItemLocalGrossTotalWithoutGST = 0;
        detail.RequestItemLocalDiscountAmountWithGST = 0;
        detail.RequestItemLocalDiscountAmountWithoutGST = 0;
        detail.RequestItemLocalTotalPriceWithGST = 0;
        detail.RequestItemLocalTotalPriceWithoutGST = 0;

        // The returned object is the argument itself, so callers holding the original reference
        // see the changes too.
        return detail;
    }

    /// <summary>
    /// Returns a shallow copy made by MemberwiseClone. Every property here is a string, a number or
    /// a DateTime, so editing the copy's fields never changes this instance. Like AddFOCStock, it
    /// awaits nothing and completes synchronously.
    /// </summary>
    public async Task<AcApprovalSupPurchaseOrderD> Clone()
    {
        return (AcApprovalSupPurchaseOrderD)this.MemberwiseClone();
    }

}
