/*
 * Carries a purchase-order request header. It holds the vendor, location, terms, currency and
 * rate, account numbers, GST, SVT and SLT flags, and a cancel flag. It then holds document-level
 * totals whose names mirror PORequestDetail's line fields, in document and Local currency and with
 * and without GST. A Request-prefixed copy of those totals follows. It ends with approval-flow
 * IDs, required and current approval levels, and create and edit audit fields.
 */
using System;

namespace JalreTro.Application.Common.Helpers
{
    public class PORequestMaster
    {
        public string ID { get; set; }
        public string VendorCode { get; set; }
        public string LocationID { get; set; }
        public string TermID { get; set; }
        public string CurrencyID { get; set; }
        /// <summary>
        /// A non-nullable decimal, so an unset rate reads as 0. Nothing in this class applies it to
        /// the Local amounts.
        /// </summary>
        public decimal CurrencyRate { get; set; }
        public string CompanyID { get; set; }
        public string AccountNoTrade { get; set; }
        public string AccountDepartmentID { get; set; }
        public string AccountJobID { get; set; }
        public string AccountNoDiscount { get; set; }
        public string AccountNoTax { get; set; }
        public string PurchaseGroupMID { get; set; }
        /// <summary>
        /// Three independent tax flags. No rule here ties them to the GST amounts.
        /// </summary>
        public bool IsEnableGST { get; set; }
        public bool IsEnableSVT { get; set; }
        public bool IsEnableSLT { get; set; }
        public bool IsCancel { get; set; }

        /// <summary>
        /// Totals run from the item gross, discount, tax and total price through a document
        /// discount to the net amount, cent balance and final amount.
        /// </summary>
        public decimal DocumentItemGrossTotal { get; set; }
        public decimal DocumentItemDiscountTotal { get; set; }
        public decimal DocumentItemTaxTotal { get; set; }
        public decimal DocumentItemTotalPrice { get; set; }
        /// <summary>
        /// The discount type is a string, and its accepted values are not defined in this class.
        /// </summary>
        public string DocumentDiscountType { get; set; }
        public decimal DocumentDiscountAmount { get; set; }
        public decimal DocumentNetAmount { get; set; }
        public decimal DocumentCentBalance { get; set; }
        public decimal DocumentFinalAmount { get; set; }

        /// <summary>
        /// Local-currency counterparts. The Local item gross total and Local discount totals sit in
        /// a later group, not in this one.
        /// </summary>
        public decimal DocumentLocalItemTaxTotal { get; set; }
        public decimal DocumentLocalItemTotalPrice { get; set; }
        public decimal DocumentLocalDiscountAmount { get; set; }
        public decimal DocumentLocalNetAmount { get; set; }
        public decimal DocumentLocalCentBalance { get; set; }
        public decimal DocumentLocalFinalAmount { get; set; }

        /// <summary>
        /// With- and without-GST splits of the item totals, plus the GST amount in both currencies.
        /// </summary>
        public decimal DocumentItemGrossTotalWithGST { get; set; }
        public decimal DocumentItemGrossTotalWithoutGST { get; set; }
        public decimal DocumentItemDiscountAmountWithGST { get; set; }
        public decimal DocumentItemDiscountAmountWithoutGST { get; set; }
        public decimal DocumentItemTotalPriceWithGST { get; set; }
        public decimal DocumentItemTotalPriceWithoutGST { get; set; }
        public decimal DocumentItemGSTAmount { get; set; }
        public decimal DocumentItemLocalGSTAmount { get; set; }

        public decimal DocumentLocalItemGrossTotal { get; set; }
        public decimal DocumentLocalItemGrossTotalWithGST { get; set; }
        public decimal DocumentLocalItemGrossTotalWithoutGST { get; set; }
        public decimal DocumentLocalItemDiscountTotalWithGST { get; set; }
        public decimal DocumentLocalItemDiscountTotalWithoutGST { get; set; }

        /// <summary>
        /// Request copy of every document total above, with the same field types.
        /// </summary>
        public decimal RequestDocumentItemGrossTotal { get; set; }
        public decimal RequestDocumentItemDiscountTotal { get; set; }
        public decimal RequestDocumentItemTaxTotal { get; set; }
        public decimal RequestDocumentItemTotalPrice { get; set; }
        public string RequestDocumentDiscountType { get; set; }
        public decimal RequestDocumentDiscountAmount { get; set; }
        public decimal RequestDocumentNetAmount { get; set; }
        public decimal RequestDocumentCentBalance { get; set; }
        public decimal RequestDocumentFinalAmount { get; set; }

        public decimal RequestDocumentLocalItemTaxTotal { get; set; }
        public decimal RequestDocumentLocalItemTotalPrice { get; set; }
        public decimal RequestDocumentLocalDiscountAmount { get; set; }
        public decimal RequestDocumentLocalNetAmount { get; set; }
        public decimal RequestDocumentLocalCentBalance { get; set; }
        public decimal RequestDocumentLocalFinalAmount { get; set; }

        public decimal RequestDocumentItemGrossTotalWithGST { get; set; }
        public decimal RequestDocumentItemGrossTotalWithoutGST { get; set; }
        public decimal RequestDocumentItemDiscountAmountWithGST { get; set; }
        public decimal RequestDocumentItemDiscountAmountWithoutGST { get; set; }
        public decimal RequestDocumentItemTotalPriceWithGST { get; set; }
        public decimal RequestDocumentItemTotalPriceWithoutGST { get; set; }
        public decimal RequestDocumentItemGSTAmount { get; set; }
        public decimal RequestDocumentItemLocalGSTAmount { get; set; }

        public decimal RequestDocumentLocalItemGrossTotal { get; set; }
        public decimal RequestDocumentLocalItemGrossTotalWithGST { get; set; }
        public decimal RequestDocumentLocalItemGrossTotalWithoutGST { get; set; }
        public decimal RequestDocumentLocalItemDiscountTotalWithGST { get; set; }
        public decimal RequestDocumentLocalItemDiscountTotalWithoutGST { get; set; }
        /// <summary>
        /// DocumentApprovalStatus is a decimal, unlike ItemApprovalStatus on each detail line,
        /// which is a string.
        /// </summary>
        public decimal DocumentApprovalStatus { get; set; }
        public string Remarks { get; set; }
        public string AcApprovalFlowID { get; set; }
        public string AcApprovalFlowTierID { get; set; }
        public string AcApprovalFlowTierLevelID { get; set; }
        /// <summary>
        /// The required and current approval levels are ints that default to 0, and nothing in this
        /// class compares them.
        /// </summary>
        public int ApprovalLevelRequired { get; set; }
        public int ApprovalLevelCurrent { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateDate { get; set; }
        public string EditBy { get; set; }
        /// <summary>
        /// EditDate is non-nullable, so a request that was never edited reads DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime EditDate { get; set; }
        /// <summary>
        /// An int, like the Stamp on each PORequestDetail line.
        /// </summary>
        public int Stamp { get; set; }
    }
}
