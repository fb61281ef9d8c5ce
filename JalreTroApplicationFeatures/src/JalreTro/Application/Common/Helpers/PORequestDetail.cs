/*
 * Carries one purchase-order request line: stock and unit-of-measure data, recent cost and usage
 * figures, then pricing in several parallel sets. The Item fields hold one pricing set, and the
 * Request-prefixed fields repeat almost the same set as a second copy. Each set splits into
 * document-currency and Local amounts, and into with-GST and without-GST amounts. Nothing is
 * computed here, so callers must fill related fields consistently themselves.
 */
using System.Collections.Generic;

namespace JalreTro.Application.Common.Helpers
{
    public class PORequestDetail
    {
        public string ID { get; set; }
        public string MasterID { get; set; }
        public string StockID { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The selected unit of measure is held as an object, while UOMID and StockUOMRate repeat
        /// it as plain values and UOMList holds VendorStockUOM entries. Nothing here keeps them in
        /// step, and UOMList is null until assigned.
        /// </summary>
        public VendorStockUOM UOM { get; set; }
        public string UOMID { get; set; }
        public decimal StockUOMRate { get; set; }
        public decimal StockBalance { get; set; }
        public List<VendorStockUOM> UOMList { get; set; }
        /// <summary>
        /// Cost and usage figures are non-nullable decimals that read as 0 when never set.
        /// </summary>
        public decimal LastCost { get; set; }
        public decimal Last30Days { get; set; }
        public decimal Last90Days { get; set; }
        public decimal FOC { get; set; }
        public string CompanyID { get; set; }

        /// <summary>
        /// Pricing in the document's currency. The discount type and tax input are strings, while
        /// the amounts are decimals.
        /// </summary>
        public decimal ItemUnitPrice { get; set; }
        public decimal ItemQuantity { get; set; }
        public decimal ItemGrossTotal { get; set; }
        public string ItemDiscountType { get; set; }
        public decimal ItemDiscountAmount { get; set; }
        public string ItemTaxInput { get; set; }
        public decimal ItemTaxAmount { get; set; }
        public decimal ItemTotalPrice { get; set; }

        /// <summary>
        /// The Local fields repeat the gross, discount, tax and total amounts. ItemCurrencyRate is
        /// stored alongside them, but no conversion happens in this class.
        /// </summary>
        public decimal ItemCurrencyRate { get; set; }
        public decimal ItemLocalGrossTotal { get; set; }
        public decimal ItemLocalDiscountAmount { get; set; }
        public decimal ItemLocalTaxAmount { get; set; }
        public decimal ItemLocalTotalPrice { get; set; }
        public bool MatchIsActive { get; set; }
        public int MatchItemNo { get; set; }
        /// <summary>
        /// Here the GST-inclusive and capital-goods flags are strings, while the request copy
        /// stores GST-inclusive as a bool, so values must be converted when moving between the two.
        /// </summary>
        public string ItemIsGSTInclusive { get; set; }
        public string ItemIsCapitalGoods { get; set; }
        public decimal ItemGSTPercent { get; set; }
        /// <summary>
        /// The input unit price, then with- and without-GST versions of unit price, gross, discount
        /// and total, and the GST amount in both currencies.
        /// </summary>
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
        /// <summary>
        /// Account numbers for the item and for GST, plus department and job account IDs.
        /// </summary>
        public string AccountNoItem { get; set; }
        public string AccountNoGST { get; set; }
        public string AcAccountDepartmentID { get; set; }
        public string AcAccountJobID { get; set; }
        /// <summary>
        /// Request copy of the pricing block. It has the same shape as the Item fields, except that
        /// RequestItemIsGSTInclusive is a bool and there is no capital-goods flag.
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
        public bool RequestItemIsGSTInclusive { get; set; }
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
        /// <summary>
        /// The line's approval status and who performed it are both strings.
        /// </summary>
        public string ItemApprovalStatus { get; set; }
        public string ItemApprovalPerformedBy { get; set; }
        /// <summary>
        /// Stamp is an int; this class gives it no behaviour.
        /// </summary>
        public int Stamp { get; set; }
        public string AcLocationID { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// The stock department and its root stock department are kept as separate IDs.
        /// </summary>
        public string AcStockDepartmentID { get; set; }
        public string AcRootStockDepartmentID { get; set; }
    }
}
