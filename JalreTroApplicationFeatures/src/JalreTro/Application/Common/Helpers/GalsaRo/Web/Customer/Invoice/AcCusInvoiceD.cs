/*
 * Defines a flat data holder for one invoice line, made only of public auto-properties with no
 * logic, validation or shared state, so no call order applies. Each trailing comment names the SQL
 * column type the value corresponds to. The properties do not enforce those sizes: a string longer
 * than its varchar length, or a decimal with more than two places, is accepted as is.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Invoice
{
    using Microsoft.Data.SqlClient;
    using System;
    using System.Dynamic;
    using System.Security.Claims;

    /// <summary>
    /// Unset members keep C# defaults. Every string starts null, whether or not it is marked with
    /// ?, and the ? only affects compile-time nullable analysis. Every decimal and Int32 starts at
    /// zero. Every DateTime starts at DateTime.MinValue, which is earlier than the smallest value a
    /// SQL datetime column accepts, so an unassigned CreateDate, EditDate, MRBillDateFrom or
    /// MRBillDateTo cannot be stored in such a column as is.
    /// </summary>
    public class AcCusInvoiceD
    {
        public string AcCusInvoiceDID { get; set; }  // varchar(15)
        public string AcCusInvoiceMID { get; set; }  // varchar(15)
        public Int32 ItemNo { get; set; }  // int
        /// <summary>
        /// ItemDisplaySeq is a decimal while ItemNo is an Int32, so a value such as 1.5 fits
        /// between 1 and 2 here, which ItemNo cannot hold.
        /// </summary>
        public decimal ItemDisplaySeq { get; set; }  // decimal(15,2)
        public string AcCompanyID { get; set; }  // varchar(30)
        public string AcStockID { get; set; }  // varchar(30)
        public string AcStockUOMID { get; set; }  // varchar(30)
        /// <summary>
        /// Each decimal(15,2) annotation allows at most 13 digits before the point and 2 after, so
        /// 9,999,999,999,999.99 is the largest such value. A price held here as 12.345 has one more
        /// place than that column keeps.
        /// </summary>
        public decimal ItemUnitPrice { get; set; }  // decimal(15,2)
        public decimal ItemQuantity { get; set; }  // decimal(15,2)
        public decimal ItemGrossTotal { get; set; }  // decimal(15,2)
        public string ItemDiscountType { get; set; }  // varchar(20)
        public decimal ItemDiscountAmount { get; set; }  // decimal(15,2)
        public decimal ItemTotalPrice { get; set; }  // decimal(15,2)
        /// <summary>
        /// The rate carries the same decimal(15,2) annotation as the amounts, so a rate such as
        /// 4.4725 keeps only two of its four decimal places once it sits in a column of that type.
        /// </summary>
        public decimal ItemCurrencyRate { get; set; }  // decimal(15,2)
        public decimal ItemLocalGrossTotal { get; set; }  // decimal(15,2)
        public decimal ItemLocalDiscountAmount { get; set; }  // decimal(15,2)
        public decimal ItemLocalTotalPrice { get; set; }  // decimal(15,2)
        public string ItemRemark1 { get; set; }  // varchar(50)
        public string ItemRemark2 { get; set; }  // varchar(50)
        /// <summary>
        /// This flag and the other varchar(1) flags, ItemIsGSTInclusive and ItemIsCapitalGoods, are
        /// plain strings. Any text, including empty or null, can be assigned, and nothing here
        /// limits them to one character.
        /// </summary>
        public string MatchIsActive { get; set; }  // varchar(1)
        public string MatchType { get; set; }  // varchar(20)
        public string MatchDocumentNo { get; set; }  // varchar(30)
        public Int32 MatchItemNo { get; set; }  // int
        public string CreateBy { get; set; }  // varchar(30)
        public DateTime CreateDate { get; set; }  // datetime
        /// <summary>
        /// EditBy is marked nullable but EditDate is a non-nullable DateTime, so when EditDate is
        /// never set it reports DateTime.MinValue rather than null.
        /// </summary>
        public string? EditBy { get; set; }  // varchar(30)
        public DateTime EditDate { get; set; }  // datetime
        public int Stamp { get; set; }  // int
        public string AcTaxID { get; set; }  // varchar(30)
        public string ItemIsGSTInclusive { get; set; }  // varchar(1)
        public string? ItemIsCapitalGoods { get; set; }  // varchar(1)
        public decimal ItemGSTPercent { get; set; }  // decimal(15,2)
        /// <summary>
        /// Each WithGST and WithoutGST pair, here and in the Local block below, is a set of
        /// independent properties. Nothing in this class computes one from the other or from
        /// ItemGSTPercent and ItemUnitPriceInput, so each value holds only what its writer assigns.
        /// </summary>
        public decimal ItemUnitPriceInput { get; set; }  // decimal(15,2)
        public decimal ItemUnitPriceWithGST { get; set; }  // decimal(15,2)
        public decimal ItemUnitPriceWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemGrossTotalWithGST { get; set; }  // decimal(15,2)
        public decimal ItemGrossTotalWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemDiscountAmountWithGST { get; set; }  // decimal(15,2)
        public decimal ItemDiscountAmountWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemTotalPriceWithGST { get; set; }  // decimal(15,2)
        public decimal ItemTotalPriceWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemGSTAmount { get; set; }  // decimal(15,2)
        public decimal ItemLocalGSTAmount { get; set; }  // decimal(15,2)
        public decimal ItemLocalGrossTotalWithGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalGrossTotalWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalDiscountAmountWithGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalDiscountAmountWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalTotalPriceWithGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalTotalPriceWithoutGST { get; set; }  // decimal(15,2)
        public string? AccountNoItem { get; set; }  // varchar(30)
        public string? AccountNoGST { get; set; }  // varchar(30)
        public string? AcAccountDepartmentID { get; set; }  // varchar(30)
        public string? AcAccountJobID { get; set; }  // varchar(30)
        public string? AcDocumentChannelID { get; set; }  // varchar(30)
        public string? AcDocumentChannelStoreID { get; set; }  // varchar(30)
        public string? AcDocumentChannelOrderID { get; set; }  // varchar(30)
        public string? AcDocumentChannelOrderItemID { get; set; }  // varchar(30)
        public string? AcSalesmanID { get; set; }  // varchar(30)
        public string? AcSalesmanID02 { get; set; }  // varchar(30)
        public decimal SalesmanCommissionAmount { get; set; }  // decimal(15,2)
        public decimal SalesmanCommissionAmount02 { get; set; }  // decimal(15,2)
        public string? AcTariffID { get; set; }  // varchar(30)
        public string? AcDocumentMarketplaceOrderID { get; set; }  // varchar(30)
        public string? AcDocumentMarketplaceChannelName { get; set; }  // varchar(30)
        public string StockBarcode { get; set; }  // varchar(20)
        public string ItemRemark3 { get; set; }  // varchar(50)
        /// <summary>
        /// The EInvoice item fields hold their own values and none is derived here from the Item
        /// amounts above. The varchar(3) IDs and EInvoiceItemMeasurement are annotated for at most
        /// three characters.
        /// </summary>
        public string AcEInvoiceItemClassificationID { get; set; }  // varchar(3)
        public string EInvoiceItemDescription { get; set; }  // varchar(100)
        public decimal EInvoiceItemUnitPrice { get; set; }  // decimal(15,2)
        public string AcEInvoiceItemTaxTypeID { get; set; }  // varchar(3)
        public decimal EInvoiceItemTaxRate { get; set; }  // decimal(15,2)
        public decimal EInvoiceItemTaxAmount { get; set; }  // decimal(15,2)
        public string EInvoiceItemTaxExemptionDetails { get; set; }  // varchar(100)
        public decimal EInvoiceItemAmountExemptedFromTax { get; set; }  // decimal(15,2)
        public decimal EInvoiceItemSubTotal { get; set; }  // decimal(15,2)
        public decimal EInvoiceItemTotalExcludingTax { get; set; }  // decimal(15,2)
        public decimal EInvoiceItemQuantity { get; set; }  // decimal(15,2)
        public string EInvoiceItemMeasurement { get; set; }  // varchar(3)
        public decimal EInvoiceItemDiscountRate { get; set; }  // decimal(15,2)
        public decimal EInvoiceItemDiscountAmount { get; set; }  // decimal(15,2)
        public decimal EInvoiceItemFeeChargeRate { get; set; }  // decimal(15,2)
        public decimal EInvoiceItemFeeChargeAmount { get; set; }  // decimal(15,2)
        public string EInvoiceItemProductTariffCode { get; set; }  // varchar(20)
        public string? AcEInvoiceItemOriginCountryID { get; set; }  // varchar(3)
        public string AcINCardPointExemptID { get; set; }  // varchar(20)
        public string? AcMRMeterTypeID { get; set; }  // varchar(20)
        /// <summary>
        /// Both meter readings are Int32, so only whole numbers up to 2,147,483,647 fit. No
        /// consumption figure between them is stored in this class.
        /// </summary>
        public Int32 MRLastMeter { get; set; }  // int
        public Int32 MRNewMeter { get; set; }  // int
        public DateTime MRBillDateFrom { get; set; }  // datetime
        public DateTime MRBillDateTo { get; set; }  // datetime
        public string? AcWSMechanicID { get; set; }  // varchar(30)
        public decimal MechanicCommissionAmount { get; set; }  // decimal(15,2)
        public string? AcWSMechanicID2 { get; set; }  // varchar(30)
        public decimal MechanicCommissionAmount2 { get; set; }  // decimal(15,2)
        public string PackageID { get; set; }  // varchar(20)
        public Int32 PackageSeq { get; set; }  // int
    }
}
