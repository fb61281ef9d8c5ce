/*
 * Holds one sales-order line as settable properties with no logic: the same members as
 * QuotationDetail plus MatchDocumentNo, MatchIsActive, MatchItemNo and MatchType. It is lighter
 * than AcCusSalesOrderD, with no keys, audit fields or separate GST and item accounts.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder
{
    /// <summary>
    /// Line of a customer sales order (AcCusSalesOrderD).
    /// </summary>
    public class SalesOrderDetail
    {
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public string AcTaxID { get; set; }
        /// <summary>
        /// A single account, where the inserted row has AccountNoGST and AccountNoItem.
        /// </summary>
        public string AccountNo { get; set; }
        public decimal ItemCurrencyRate { get; set; }
        public decimal ItemDiscountAmount { get; set; }
        public decimal ItemDiscountAmountWithGST { get; set; }
        public decimal ItemDiscountAmountWithoutGST { get; set; }
        public string ItemDiscountType { get; set; }
        public decimal ItemGSTAmount { get; set; }
        public decimal ItemGrossTotal { get; set; }
        public decimal ItemGrossTotalWithGST { get; set; }
        public decimal ItemGrossTotalWithoutGST { get; set; }
        public string ItemIsGSTInclusive { get; set; }
        public decimal ItemLocalDiscountAmount { get; set; }
        public decimal ItemLocalDiscountAmountWithGST { get; set; }
        public decimal ItemLocalDiscountAmountWithoutGST { get; set; }
        public decimal ItemLocalGSTAmount { get; set; }
        public decimal ItemLocalGrossTotal { get; set; }
        public decimal ItemLocalGrossTotalWithGST { get; set; }
        public decimal ItemLocalGrossTotalWithoutGST { get; set; }
        public decimal ItemLocalTotalPrice { get; set; }
        public decimal ItemLocalTotalPriceWithGST { get; set; }
        public decimal ItemLocalTotalPriceWithoutGST { get; set; }
        public decimal ItemQuantity { get; set; }
        public string ItemRemark1 { get; set; }
        public decimal ItemTotalPrice { get; set; }
        public decimal ItemTotalPriceWithGST { get; set; }
        public decimal ItemTotalPriceWithoutGST { get; set; }
        /// <summary>
        /// Only one unit price here; the inserted row adds ItemUnitPriceInput and the With and
        /// WithoutGST unit prices.
        /// </summary>
        public decimal ItemUnitPrice { get; set; }
        public string MatchDocumentNo { get; set; }
        public string MatchIsActive { get; set; }
        /// <summary>
        /// An int, so it defaults to 0 when no match is set, while the Match strings default to
        /// null.
        /// </summary>
        public int MatchItemNo { get; set; }
        public string MatchType { get; set; }
        public string StockBarcode { get; set; }
        /// <summary>
        /// Whole percent only; AcCusSalesOrderD keeps a decimal ItemGSTPercent.
        /// </summary>
        public int TaxPercent { get; set; }
    }
}
