/*
 * Mirrors the columns of one sales-order line row for insertion, with no logic. It holds the keys
 * of the line, its header and company, the stock, tax and account references, audit fields, every
 * unit price, discount, GST, gross and total amount in document and ItemLocal form, and the Match
 * fields. Unlike SalesOrderDetail, it splits the account into AccountNoGST and AccountNoItem and
 * adds Stamp and ItemDisplaySeq.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder
{
    /// <summary>
    /// AcCusSalesOrderD row as it is inserted.
    /// </summary>
    public class AcCusSalesOrderD
    {
        public string AcAccountDepartmentID { get; set; }
        public string AcAccountJobID { get; set; }
        public string AcCompanyID { get; set; }
        /// <summary>
        /// These four channel IDs are the only strings declared nullable in this class, so they may
        /// be left null on insert.
        /// </summary>
        public string? AcDocumentChannelID { get; set; }
        public string? AcDocumentChannelStoreID { get; set; }
        public string? AcDocumentChannelOrderID { get; set; }
        public string? AcDocumentChannelOrderItemID { get; set; }
        public string AcCusSalesOrderDID { get; set; }
        public string AcCusSalesOrderMID { get; set; }
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public string AcTariffID { get; set; }
        public string AcTaxID { get; set; }
        public string AccountNoGST { get; set; }
        public string AccountNoItem { get; set; }
        public string CreateBy { get; set; }
        /// <summary>
        /// Nullable, unlike the quotation header's dates, so an unset audit date stays null rather
        /// than DateTime.MinValue.
        /// </summary>
        public DateTime? CreateDate { get; set; }
        public string EditBy { get; set; }
        public DateTime? EditDate { get; set; }
        public decimal ItemCurrencyRate { get; set; }
        public decimal ItemDiscountAmount { get; set; }
        public decimal ItemDiscountAmountWithGST { get; set; }
        public decimal ItemDiscountAmountWithoutGST { get; set; }
        public string ItemDiscountType { get; set; }
        /// <summary>
        /// A decimal, while ItemNo below is an int, so a display position can fall between two
        /// whole numbers, such as 1.5.
        /// </summary>
        public decimal ItemDisplaySeq { get; set; }
        public decimal ItemGSTAmount { get; set; }
        public decimal ItemGSTPercent { get; set; }
        public decimal ItemGrossTotal { get; set; }
        public decimal ItemGrossTotalWithGST { get; set; }
        public decimal ItemGrossTotalWithoutGST { get; set; }
        public string ItemIsCapitalGoods { get; set; }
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
        public int ItemNo { get; set; }
        public decimal ItemQuantity { get; set; }
        public string ItemRemark1 { get; set; }
        public string ItemRemark2 { get; set; }
        public string ItemRemark3 { get; set; }
        public decimal ItemTotalPrice { get; set; }
        public decimal ItemTotalPriceWithGST { get; set; }
        public decimal ItemTotalPriceWithoutGST { get; set; }
        public decimal ItemUnitPrice { get; set; }
        /// <summary>
        /// ItemUnitPriceInput sits beside the With and WithoutGST unit prices; the code that fills
        /// this row decides how they relate.
        /// </summary>
        public decimal ItemUnitPriceInput { get; set; }
        public decimal ItemUnitPriceWithGST { get; set; }
        public decimal ItemUnitPriceWithoutGST { get; set; }
        public string MatchDocumentNo { get; set; }
        public string MatchIsActive { get; set; }
        public int MatchItemNo { get; set; }
        public string MatchType { get; set; }
        /// <summary>
        /// Stamp is a plain int that nothing in this class changes.
        /// </summary>
        public int Stamp { get; set; }
        public string StockBarcode { get; set; }
    }
}
