/*
 * Flat data holder for one e-invoice transaction line, tied to its header by
 * AcEInvoiceTransactionMID and carrying classification, origin country and tax type IDs, quantity,
 * unit price, discounts, fees, tax and totals.
 */
namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// Line of an e-invoice transaction (AcEInvoiceTransactionD row).
    /// </summary>
    public class EInvoiceTransD
    {
        public string AcEInvoiceItemClassificationID { get; set; }
        public string AcEInvoiceItemOriginCountryID { get; set; }
        public string AcEInvoiceItemTaxTypeID { get; set; }
        public string AcEInvoiceTransactionDID { get; set; }
        public string AcEInvoiceTransactionMID { get; set; }
        public int DocumentItemNo { get; set; }
        public string EInvoiceDocumentNumber { get; set; }
        public decimal EInvoiceItemAmountExemptedFromTax { get; set; }
        public string EInvoiceItemDescription { get; set; }
        public decimal EInvoiceItemDiscountAmount { get; set; }
        /// <summary>
        /// Discount and fee rates and amounts are stored side by side; this class does not derive
        /// one from the other.
        /// </summary>
        public decimal EInvoiceItemDiscountRate { get; set; }
        public decimal EInvoiceItemFeeChargeAmount { get; set; }
        public decimal EInvoiceItemFeeChargeRate { get; set; }
        public string EInvoiceItemMeasurement { get; set; }
        public string EInvoiceItemProductTariffCode { get; set; }
        public decimal EInvoiceItemQuantity { get; set; }
        public decimal EInvoiceItemSubTotal { get; set; }
        public decimal EInvoiceItemTaxAmount { get; set; }
        public string EInvoiceItemTaxExemptionDetails { get; set; }
        public decimal EInvoiceItemTaxRate { get; set; }
        /// <summary>
        /// The totals are plain fields too; nothing here checks that quantity, unit price,
        /// discount, fees and tax add up to them.
        /// </summary>
        public decimal EInvoiceItemTotalExcludingTax { get; set; }
        public decimal EInvoiceItemUnitPrice { get; set; }
        public int PositionNo { get; set; }
    }
}
