/*
 * Holds one credit note line as plain properties: stock and unit-of-measure keys, price, quantity,
 * discount, tax and account fields, each amount in document and local currency and in WithGST and
 * WithoutGST forms, plus fields naming a matched document and item. It has no methods, so nothing
 * checks that the totals agree with price times quantity. Whoever fills an instance must compute
 * and set each amount.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.CreditNote
{
    public class CreditNoteDetail
    {
        public string? AcCusCreditNoteDID { get; set; }
        /// <summary>
        /// This is non-nullable but has no initializer, so it is null on a new instance until the
        /// caller copies in the header's AcCusCreditNoteMID. No code here ties a line to its
        /// header.
        /// </summary>
        public string AcCusCreditNoteMID { get; set; }
        public int ItemNo { get; set; }
        public decimal ItemDisplaySeq { get; set; } = 0;
        public string AcCompanyID { get; set; }
        public string AcStockID { get; set; }
        public string? StockDescription { get; set; }
        public string AcStockUOMID { get; set; }
        public string? StockBarcode { get; set; } = null;
        public string? UOMDescription { get; set; }
        public decimal ItemUnitPrice { get; set; }
        public decimal ItemQuantity { get; set; }
        public decimal ItemGrossTotal { get; set; } = 0;
        public string? ItemDiscountType { get; set; } = null;
        public decimal ItemDiscountAmount { get; set; } = 0;
        public decimal ItemTotalPrice { get; set; } = 0;
        public decimal ItemLocalTotalPrice { get; set; } = 0;
        public string? ItemRemark1 { get; set; } = null;
        public string? ItemRemark2 { get; set; } = null;
        public string? AcTaxID { get; set; } = null;
        public string? TaxType { get; set; }
        /// <summary>
        /// This is an int, so only whole percentages fit and a fractional rate cannot be stored
        /// here.
        /// </summary>
        public int TaxPercent { get; set; } = 0;
        public string AccountNo { get; set; }
        public string? AccountDesc { get; set; }
        /// <summary>
        /// This is held as a string, not a bool, so the class puts no limit on which values it may
        /// hold.
        /// </summary>
        public string ItemIsGSTInclusive { get; set; }
        public decimal ItemCurrencyRate { get; set; }
        public decimal ItemGSTAmount { get; set; } = 0;
        public decimal ItemUnitPriceInput { get; set; } = 0;
        public decimal ItemUnitPriceWithGST { get; set; } = 0;
        public decimal ItemUnitPriceWithoutGST { get; set; } = 0;
        /// <summary>
        /// None of the WithGST and WithoutGST pairs is derived from another. Changing one leaves
        /// its partner and the plain total as they were.
        /// </summary>
        public decimal ItemGrossTotalWithGST { get; set; } = 0;
        public decimal ItemGrossTotalWithoutGST { get; set; } = 0;
        public decimal ItemDiscountAmountWithGST { get; set; } = 0;
        public decimal ItemDiscountAmountWithoutGST { get; set; } = 0;
        public decimal ItemTotalPriceWithGST { get; set; } = 0;
        public decimal ItemTotalPriceWithoutGST { get; set; } = 0;
        public decimal ItemLocalGrossTotal { get; set; } = 0;
        public decimal ItemLocalDiscountAmount { get; set; } = 0;
        public decimal ItemLocalTaxAmount { get; set; } = 0;
        public decimal ItemLocalGSTAmount { get; set; } = 0;
        public decimal ItemLocalGrossTotalWithGST { get; set; } = 0;
        public decimal ItemLocalGrossTotalWithoutGST { get; set; } = 0;
        public decimal ItemLocalDiscountAmountWithGST { get; set; } = 0;
        public decimal ItemLocalDiscountAmountWithoutGST { get; set; } = 0;
        public decimal ItemLocalTotalPriceWithGST { get; set; } = 0;
        public decimal ItemLocalTotalPriceWithoutGST { get; set; } = 0;
        public string? AcEInvoiceItemTaxTypeID { get; set; } = null;
        public string? AcEInvoiceItemClassificationID { get; set; } = null;
        public string? MatchIsActive { get; set; }
        public string? MatchType { get; set; } = null;
        public string? MatchDocumentNo { get; set; } = null;
        public int MatchItemNo { get; set; } = 0;
    }
}
