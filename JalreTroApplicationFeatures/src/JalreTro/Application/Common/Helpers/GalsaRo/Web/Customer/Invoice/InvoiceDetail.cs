/*
 * Defines InvoiceDetail, a logic-free set of auto-properties for one invoice line. It reuses many
 * AcCusInvoiceD property names and types and adds text fields such as StockDescription,
 * UOMDescription, TaxType and AccountDesc next to the IDs they sit beside. Nothing is computed or
 * checked, and the trailing comments record SQL column types whose lengths and precision the
 * properties do not enforce.
 */
using System;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Invoice
{
    /// <summary>
    /// Unassigned strings are null and unassigned numbers are zero, so an instance that was never
    /// filled shows zero totals rather than missing ones.
    /// </summary>
    public class InvoiceDetail
    {

        public string AcCusInvoiceDID { get; set; }  // varchar(15)
        public string AcCusInvoiceMID { get; set; }  // varchar(15)
        public Int32 ItemNo { get; set; }  // int
        public decimal ItemDisplaySeq { get; set; }  // decimal(15,2)
        public string AcCompanyID { get; set; }  // varchar(30)
        public string AcStockID { get; set; }  // varchar(30)
        public string StockDescription { get; set; }  // varchar(255)
        public string AcStockUOMID { get; set; }  // varchar(30)
        public string StockBarcode { get; set; }  // varchar(20)
        public string UOMDescription { get; set; }  // varchar(30)
        public decimal ItemUnitPrice { get; set; }  // decimal(15,2)
        public decimal ItemQuantity { get; set; }  // decimal(15,2)
        public decimal ItemGrossTotal { get; set; }  // decimal(15,2)
        public string ItemDiscountType { get; set; }  // varchar(20)
        public decimal ItemDiscountAmount { get; set; }  // decimal(15,2)
        /// <summary>
        /// ItemTaxAmount and ItemLocalTaxAmount are separate properties from ItemGSTAmount and
        /// ItemLocalGSTAmount. None of the four is filled from another here.
        /// </summary>
        public decimal ItemTaxAmount { get; set; }  // decimal(15,2)
        public decimal ItemTotalPrice { get; set; }  // decimal(15,2)
        public decimal ItemLocalTotalPrice { get; set; }  // decimal(15,2)
        public string ItemRemark1 { get; set; }  // varchar(50)
        public string ItemRemark2 { get; set; }  // varchar(50)
        public string AcTaxID { get; set; }  // varchar(30)
        public string TaxType { get; set; }  // varchar(20)
        /// <summary>
        /// TaxPercent is an int, unlike the decimal ItemGSTPercent on AcCusInvoiceD, so a rate of
        /// 6.5 cannot be held. Assigning it from a decimal needs an explicit cast, which truncates
        /// 6.5 to 6.
        /// </summary>
        public int TaxPercent { get; set; }  // int
        public string AccountNo { get; set; }  // varchar(30)
        public string AccountDesc { get; set; }  // varchar(200)
        /// <summary>
        /// This flag is a one-character string, not a bool, so it starts null and accepts any text.
        /// </summary>
        public string ItemIsGSTInclusive { get; set; }  // varchar(1)
        public decimal ItemCurrencyRate { get; set; }  // decimal(15,2)
        public decimal ItemGSTAmount { get; set; }  // decimal(15,2)
        public decimal ItemUnitPriceInput { get; set; }  // decimal(15,2)
        public decimal ItemUnitPriceWithGST { get; set; }  // decimal(15,2)
        public decimal ItemUnitPriceWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemGrossTotalWithGST { get; set; }  // decimal(15,2)
        public decimal ItemGrossTotalWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemDiscountAmountWithGST { get; set; }  // decimal(15,2)
        public decimal ItemDiscountAmountWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemTotalPriceWithGST { get; set; }  // decimal(15,2)
        public decimal ItemTotalPriceWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalGrossTotal { get; set; }  // decimal(15,2)
        public decimal ItemLocalDiscountAmount { get; set; }  // decimal(15,2)
        public decimal ItemLocalTaxAmount { get; set; }  // decimal(15,2)
        public decimal ItemLocalGSTAmount { get; set; }  // decimal(15,2)
        public decimal ItemLocalGrossTotalWithGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalGrossTotalWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalDiscountAmountWithGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalDiscountAmountWithoutGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalTotalPriceWithGST { get; set; }  // decimal(15,2)
        public decimal ItemLocalTotalPriceWithoutGST { get; set; }  // decimal(15,2)
        public string MatchIsActive { get; set; }  // varchar(1)
        public string MatchType { get; set; }  // varchar(20)
        public string MatchDocumentNo { get; set; }  // varchar(30)
        public Int32 MatchItemNo { get; set; }  // int

    }
}
