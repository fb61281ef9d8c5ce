/*
 * Defines the data carriers used when saving a customer credit note: a wide header record and a
 * holder for prepared detail lines. Neither type has logic, and every member is a public
 * auto-property, so callers fill and read them directly and nothing checks that related fields
 * agree. ID fields sit beside name or description fields, and document-currency amounts sit beside
 * local-currency amounts, with no code here linking them. PrepareDetailRecords carries credit note
 * lines and invoice lines side by side, together with a text error from the step that built them.
 */
using System;
using System.Collections.Generic;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web
{
    #region Save Customer Invoice

    /// <summary>
    /// Header record of one customer credit note. It holds stored IDs next to their display names
    /// and descriptions (Name/Desc fields), plus the e-invoice fields. Flags such as IsCancel,
    /// IsEnableGST and IsRoundCent are strings, not bool, so they must be compared as text.
    /// </summary>
    public class CustomerCreditNoteHeader
    {
        /// <summary>
        /// Unlike the other amounts this is int, so it holds whole values only and any fraction
        /// assigned through a cast is lost.
        /// </summary>
        public int TotalDocAmount { get; set; }
        /// <summary>
        /// This is decimal while TotalDocAmount is int, so the two can differ by a fraction. For
        /// example, 125.75m stored here becomes 125 if cast into TotalDocAmount, because the cast
        /// truncates toward zero.
        /// </summary>
        public decimal TotalFinalDocAmount { get; set; }
        /// <summary>
        /// The document number is free text, and nothing in this class enforces a format or
        /// uniqueness.
        /// </summary>
        public string DocumentNumber { get; set; }
        /// <summary>
        /// This ID is paired with AcCustomerName further down, but the class does not tie them
        /// together. Changing the ID leaves the stored name stale until the caller resets it.
        /// </summary>
        public string AcCustomerID { get; set; }
        /// <summary>
        /// This ID is paired with AcLocationDesc further down, and the two are kept in step only by
        /// whoever fills the record.
        /// </summary>
        public string AcLocationID { get; set; }
        /// <summary>
        /// Every DateTime here is non-nullable, so a date never set reads as DateTime.MinValue
        /// rather than null. SQL Server's datetime type cannot store that value, though datetime2
        /// can.
        /// </summary>
        public DateTime DocumentDate { get; set; }
        /// <summary>
        /// AcTermDesc and AcSalesmanName further down hold the display text for these two IDs.
        /// </summary>
        public string AcTermID { get; set; }
        public string AcSalesmanID { get; set; }
        /// <summary>
        /// No property computes any of the item, discount, net or final totals from another. Code
        /// that changes the lines has to set each total itself.
        /// </summary>
        public decimal DocumentItemGrossTotal { get; set; }
        public decimal DocumentItemDiscountTotal { get; set; }
        public decimal DocumentItemTotalPrice { get; set; }
        /// <summary>
        /// As a plain string, the allowed discount types are not limited by this class.
        /// </summary>
        public string DocumentDiscountType { get; set; }
        public decimal DocumentDiscountAmount { get; set; }
        public decimal DocumentNetAmount { get; set; }
        /// <summary>
        /// The cent balance is stored apart from IsRoundCent further down, and the class does not
        /// connect the two.
        /// </summary>
        public decimal DocumentCentBalance { get; set; }
        public decimal DocumentFinalAmount { get; set; }
        /// <summary>
        /// The e-invoice side has its own AcEInvoiceCurrencyID and EInvoiceCurrencyRate, held
        /// independently of this pair.
        /// </summary>
        public string AcCurrencyID { get; set; }
        /// <summary>
        /// The DocumentLocal* fields below sit beside the document-currency amounts above.
        /// CurrencyRate is the one rate field on the header for both sets.
        /// </summary>
        public decimal CurrencyRate { get; set; }
        /// <summary>
        /// Each local amount is stored, not derived from CurrencyRate. A rate change therefore
        /// leaves these values untouched until they are reassigned.
        /// </summary>
        public decimal DocumentLocalItemTotalPrice { get; set; }
        public decimal DocumentLocalDiscountAmount { get; set; }
        public decimal DocumentLocalNetAmount { get; set; }
        public decimal DocumentLocalCentBalance { get; set; }
        public decimal DocumentLocalFinalAmount { get; set; }
        /// <summary>
        /// The applied and unapplied amounts have currency counterparts further down
        /// (DocumentItemCurrencyAppliedAmount and DocumentUnappliedCurrencyAmount).
        /// </summary>
        public decimal DocumentItemAppliedAmount { get; set; }
        public decimal DocumentUnappliedAmount { get; set; }
        public string RefDocumentNo { get; set; }
        public string DocumentRemark { get; set; }
        /// <summary>
        /// The four extra remarks are independent free-text slots with no shared meaning set here.
        /// </summary>
        public string ExtraRemark1 { get; set; }
        public string ExtraRemark2 { get; set; }
        public string ExtraRemark3 { get; set; }
        public string ExtraRemark4 { get; set; }
        public string DocumentNote { get; set; }
        /// <summary>
        /// A string property on a new object is null. Calling an instance method such as Equals on
        /// an unset flag throws NullReferenceException, while == or string.Equals with two
        /// arguments does not.
        /// </summary>
        public string IsCancel { get; set; }
        public string DocumentYourReference { get; set; }
        public string ShipToRemark { get; set; }
        public string ShipToShipVia { get; set; }
        /// <summary>
        /// The ship-to address is numbered 1 to 4, whereas the e-invoice address lines further down
        /// are numbered 0 to 2. Code that maps between them cannot pair the lines by index.
        /// </summary>
        public string ShipToAddress1 { get; set; }
        public string ShipToAddress2 { get; set; }
        public string ShipToAddress3 { get; set; }
        public string ShipToAddress4 { get; set; }
        public string ShipToPhone1 { get; set; }
        public string ShipToPhone2 { get; set; }
        public string ShipToFax { get; set; }
        public string ShipToContact1 { get; set; }
        public string ShipToContact2 { get; set; }
        public string ShipToAttention { get; set; }
        /// <summary>
        /// The create and edit audit fields are set by the caller, and nothing here stamps them
        /// automatically.
        /// </summary>
        public string CreateBy { get; set; }
        public DateTime CreateDate { get; set; }
        public string EditBy { get; set; }
        public DateTime EditDate { get; set; }
        /// <summary>
        /// On a new object this defaults to 0.
        /// </summary>
        public int Stamp { get; set; }
        public string AcCompanyID { get; set; }
        /// <summary>
        /// This flag is a string, like IsCancel, while the WithGST and WithoutGST amounts below are
        /// separate stored decimals rather than values derived from it.
        /// </summary>
        public string IsEnableGST { get; set; }
        public decimal DocumentItemGrossTotalWithGST { get; set; }
        public decimal DocumentItemGrossTotalWithoutGST { get; set; }
        public decimal DocumentItemDiscountAmountWithGST { get; set; }
        public decimal DocumentItemDiscountAmountWithoutGST { get; set; }
        public decimal DocumentItemTotalPriceWithGST { get; set; }
        public decimal DocumentItemTotalPriceWithoutGST { get; set; }
        public decimal DocumentItemGSTAmount { get; set; }
        /// <summary>
        /// The word order here is "ItemLocal", while the neighbouring fields use "LocalItem", so a
        /// search by one prefix misses the other.
        /// </summary>
        public decimal DocumentItemLocalGSTAmount { get; set; }
        public decimal DocumentLocalItemGrossTotal { get; set; }
        public decimal DocumentLocalItemGrossTotalWithGST { get; set; }
        public decimal DocumentLocalItemGrossTotalWithoutGST { get; set; }
        public decimal DocumentLocalItemDiscountTotalWithGST { get; set; }
        public decimal DocumentLocalItemDiscountTotalWithoutGST { get; set; }
        /// <summary>
        /// The department and job IDs and the three account numbers pair with the Desc fields
        /// further down (AcAccountDepartmentDesc, AcAccountJobDesc and
        /// AccountDescTrade/Tax/Discount).
        /// </summary>
        public string AcAccountDepartmentID { get; set; }
        public string AcAccountJobID { get; set; }
        public string AccountNoTrade { get; set; }
        public string AccountNoDiscount { get; set; }
        public string AccountNoTax { get; set; }
        /// <summary>
        /// AcCountryName further down holds the display text for this ID.
        /// </summary>
        public string AcCountryID { get; set; }
        public string IsRoundCent { get; set; }
        public string ExportDeclarationNumber { get; set; }
        public decimal DocumentItemCurrencyAppliedAmount { get; set; }
        public decimal DocumentUnappliedCurrencyAmount { get; set; }
        /// <summary>
        /// Gain, loss and the combined gain/loss are three stored values, and no code here derives
        /// the third from the other two.
        /// </summary>
        public decimal DocumentItemExchangeGainAmount { get; set; }
        public decimal DocumentItemExchangeLossAmount { get; set; }
        public decimal DocumentItemExchangeGainLossAmount { get; set; }
        /// <summary>
        /// These name and description fields hold display text only and are not read by anything in
        /// this class.
        /// </summary>
        public string AcCountryName { get; set; }
        public string AcCustomerName { get; set; }
        public string AcTermDesc { get; set; }
        public string AcSalesmanName { get; set; }
        public string AcLocationDesc { get; set; }
        public string AcCompanyName { get; set; }
        public string AccountDescTrade { get; set; }
        public string AccountDescTax { get; set; }
        public string AccountDescDiscount { get; set; }
        public string AcAccountJobDesc { get; set; }
        public string AcAccountDepartmentDesc { get; set; }
        /// <summary>
        /// Like the other flags, SLT and SVT are strings rather than bool.
        /// </summary>
        public string IsEnableSLT { get; set; }
        public string IsEnableSVT { get; set; }
        public string SSTExemptionCertNumber { get; set; }
        /// <summary>
        /// AcShippingMethodDesc on the next line is its display text.
        /// </summary>
        public string AcShippingMethodID { get; set; }
        public string AcShippingMethodDesc { get; set; }
        public string IsEnableEInvoiceMYS { get; set; }
        /// <summary>
        /// Flow, status and overall status are separate IDs. The overall flow ID is further down,
        /// at AcEInvoiceDocumentOverallFlowID.
        /// </summary>
        public string AcEInvoiceDocumentFlowID { get; set; }
        public string AcEInvoiceDocumentStatusID { get; set; }
        public string AcEInvoiceDocumentOverallStatusID { get; set; }
        /// <summary>
        /// The e-invoice date windows come in From/To pairs. Unset ends stay DateTime.MinValue, so
        /// an empty window cannot be told from one starting at that value.
        /// </summary>
        public DateTime ConsolidatedEInvoiceEligibleSubmitDateFrom { get; set; }
        /// <summary>
        /// The consolidated window is stored apart from the plain e-invoice submit window below,
        /// and nothing here orders From before To.
        /// </summary>
        public DateTime ConsolidatedEInvoiceEligibleSubmitDateTo { get; set; }
        public DateTime ConsolidatedEInvoiceScheduledSubmitDate { get; set; }
        public DateTime EInvoiceEligibleSubmitDateFrom { get; set; }
        public DateTime EInvoiceEligibleSubmitDateTo { get; set; }
        public DateTime EInvoiceEligibleScheduledSubmitDate { get; set; }
        public DateTime EInvoiceEligibleRequestRejectDateFrom { get; set; }
        public DateTime EInvoiceEligibleRequestRejectDateTo { get; set; }
        public DateTime EInvoiceEligibleCancelDateFrom { get; set; }
        public DateTime EInvoiceEligibleCancelDateTo { get; set; }
        /// <summary>
        /// This string flag sits beside the consolidated document number, and the class does not
        /// require one to be set when the other is.
        /// </summary>
        public string IsConsolidatedEInvoice { get; set; }
        public string EInvoiceDocumentNumber_Consolidated { get; set; }
        /// <summary>
        /// The _Supplier, _Buyer and _ShippingRecipient suffixes mark which party a field belongs
        /// to. Each party carries the same run of registration and address fields, so a change to
        /// one party's set usually needs the same change for the others.
        /// </summary>
        public string EInvoiceRegName_Supplier { get; set; }
        /// <summary>
        /// Only the supplier side has tourism tax, MSIC and business activity fields, so the
        /// buyer's set is shorter.
        /// </summary>
        public string EInvoiceRegName_Buyer { get; set; }
        public string EInvoiceRegTIN_Supplier { get; set; }
        public string EInvoiceRegNumber_Supplier { get; set; }
        /// <summary>
        /// The registration-type fields put the party in the middle of the name instead of as a
        /// suffix, so a search by suffix misses them.
        /// </summary>
        public string EInvoiceSupplierRegType { get; set; }
        public string EInvoiceRegSSTNumber_Supplier { get; set; }
        public string EInvoiceRegTourismTaxRegNumber_Supplier { get; set; }
        public string EInvoiceRegEmail_Supplier { get; set; }
        public string AcEInvoiceSupplierMSICID_Supplier { get; set; }
        public string EInvoiceRegBusinessActivityDescription_Supplier { get; set; }
        public string EInvoiceRegTIN_Buyer { get; set; }
        public string EInvoiceRegNumber_Buyer { get; set; }
        public string EInvoiceBuyerRegType { get; set; }
        public string EInvoiceRegSSTNumber_Buyer { get; set; }
        public string EInvoiceRegEmail_Buyer { get; set; }
        public string EInvoiceAddressLine0_Supplier { get; set; }
        public string EInvoiceAddressLine1_Supplier { get; set; }
        public string EInvoiceAddressLine2_Supplier { get; set; }
        public string EInvoiceAddressPostalZone_Supplier { get; set; }
        public string EInvoiceAddressCityName_Supplier { get; set; }
        public string AcEInvoiceAddressStateID_Supplier { get; set; }
        public string AcEInvoiceAddressCountryID_Supplier { get; set; }
        public string EInvoiceAddressLine0_Buyer { get; set; }
        public string EInvoiceAddressLine1_Buyer { get; set; }
        public string EInvoiceAddressLine2_Buyer { get; set; }
        public string EInvoiceAddressPostalZone_Buyer { get; set; }
        public string EInvoiceAddressCityName_Buyer { get; set; }
        public string AcEInvoiceAddressStateID_Buyer { get; set; }
        public string AcEInvoiceAddressCountryID_Buyer { get; set; }
        public string EInvoiceRegContactNumber_Supplier { get; set; }
        public string EInvoiceRegContactNumber_Buyer { get; set; }
        /// <summary>
        /// The version, document type and e-invoice number are free text, kept apart from
        /// DocumentNumber.
        /// </summary>
        public string EInvoiceVersion { get; set; }
        public string AcEInvoiceDocumentTypeID { get; set; }
        public string EInvoiceDocumentNumber { get; set; }
        /// <summary>
        /// This is kept apart from EInvoiceValidationUUID, which holds this document's own
        /// validation result.
        /// </summary>
        public string EInvoiceValidationUUID_Original { get; set; }
        /// <summary>
        /// The cancel reason is plain text, with no link to IsCancel enforced here.
        /// </summary>
        public string EInvoiceCancelReason { get; set; }
        /// <summary>
        /// Date and DateTime are two stored values of the same type, and nothing keeps them
        /// consistent.
        /// </summary>
        public DateTime EInvoiceDate { get; set; }
        public DateTime EInvoiceDateTime { get; set; }
        public string EInvoiceIssuerDigitalSignature { get; set; }
        /// <summary>
        /// This currency and rate are independent of AcCurrencyID and CurrencyRate on the credit
        /// note itself.
        /// </summary>
        public string AcEInvoiceCurrencyID { get; set; }
        public decimal EInvoiceCurrencyRate { get; set; }
        /// <summary>
        /// The billing period start and end follow the same unset-as-MinValue rule as the other
        /// dates.
        /// </summary>
        public string AcEInvoiceBillingFrequencyID { get; set; }
        public DateTime EInvoiceBillingPeriodStartDate { get; set; }
        public DateTime EInvoiceBillingPeriodEndDate { get; set; }
        /// <summary>
        /// The header holds one tax type and one set of per-type amounts. Several tax types at
        /// document level cannot be held here at once.
        /// </summary>
        public string AcEInvoiceItemTaxTypeID_Document { get; set; }
        public decimal EInvoiceDocumentTaxAmountPerTaxType { get; set; }
        public decimal EInvoiceDocumentTotalTaxableAmountPerTaxType { get; set; }
        public string EInvoiceDocumentTaxExemptionDetails { get; set; }
        public decimal EInvoiceDocumentAmountExemptedFromTax { get; set; }
        /// <summary>
        /// These e-invoice totals are stored separately from the Document* totals, and no code here
        /// checks that they agree.
        /// </summary>
        public decimal EInvoiceTotalExcludingTax { get; set; }
        public decimal EInvoiceTotalIncludingTax { get; set; }
        public decimal EInvoiceTotalNetAmount { get; set; }
        public decimal EInvoiceTotalDiscountValue { get; set; }
        public decimal EInvoiceTotalFeeChargeAmount { get; set; }
        public decimal EInvoiceTotalTaxAmount { get; set; }
        public decimal EInvoiceTotalPayableAmount { get; set; }
        public decimal EInvoiceRoundingAmount { get; set; }
        /// <summary>
        /// Payment mode, bank account and terms are free text or IDs, and the prepayment has its
        /// own amount, date and reference.
        /// </summary>
        public string AcEInvoicePaymentModeID { get; set; }
        public string EInvoiceSupplierBankAccountNumber { get; set; }
        public string EInvoicePaymentTerms { get; set; }
        public decimal EInvoicePrePaymentAmount { get; set; }
        public DateTime EInvoicePrePaymentDate { get; set; }
        public DateTime EInvoicePrePaymentDateTime { get; set; }
        public string EInvoicePrePaymentReferenceNumber { get; set; }
        public string EInvoiceBillReferenceNumber { get; set; }
        /// <summary>
        /// Both shipping flags are strings, compared as text like the other flags.
        /// </summary>
        public string EInvoiceIsShippingRecipientApplicable { get; set; }
        public string EInvoiceIsBillingSameAsShipping { get; set; }
        /// <summary>
        /// Shipping-recipient fields use a prefix (EInvoiceShippingRecipient...), except the state
        /// and country IDs, which use the _ShippingRecipient suffix.
        /// </summary>
        public string EInvoiceShippingRecipientName { get; set; }
        public string EInvoiceShippingRecipientAddressLine0 { get; set; }
        public string EInvoiceShippingRecipientAddressLine1 { get; set; }
        public string EInvoiceShippingRecipientAddressLine2 { get; set; }
        public string EInvoiceShippingRecipientAddressPostalZone { get; set; }
        public string EInvoiceShippingRecipientAddressCityName { get; set; }
        public string AcEInvoiceAddressStateID_ShippingRecipient { get; set; }
        public string AcEInvoiceAddressCountryID_ShippingRecipient { get; set; }
        public string EInvoiceShippingRecipientTIN { get; set; }
        public string EInvoiceShippingRecipientRegNumber { get; set; }
        public string EInvoiceShippingRecipientRegType { get; set; }
        /// <summary>
        /// The customs, incoterms and trade agreement fields are unvalidated strings.
        /// </summary>
        public string EInvoiceCustomsFormReferenceNumber { get; set; }
        public string EInvoiceIncoterms { get; set; }
        public string EInvoiceFreeTradeAgreement { get; set; }
        public string EInvoiceAuthorisationNumberForCertifiedExporter { get; set; }
        public string EInvoiceCustomsFormNo2ReferenceNumber { get; set; }
        /// <summary>
        /// The additional discount, fee and other charges are stored amounts. The class does not
        /// fold them into EInvoiceTotalPayableAmount.
        /// </summary>
        public decimal EInvoiceAdditionalDiscountAmount { get; set; }
        public decimal EInvoiceAdditionalFeeAmount { get; set; }
        public string EInvoiceOtherChargesIsEnabled { get; set; }
        public decimal EInvoiceOtherChargesAmount { get; set; }
        public string EInvoiceOtherChargesReason { get; set; }
        /// <summary>
        /// The submission UUID and validation UUID are separate values, and both are null until
        /// assigned.
        /// </summary>
        public string EInvoiceSubmissionUUID { get; set; }
        public string EInvoiceValidationUUID { get; set; }
        public DateTime EInvoiceValidationDateTime { get; set; }
        public DateTime EInvoiceValidationDate { get; set; }
        public string EInvoiceValidationLink { get; set; }
        /// <summary>
        /// This is separate from Stamp, which belongs to the credit note record itself.
        /// </summary>
        public int EInvoiceProcessStamp { get; set; }
        /// <summary>
        /// The process name, actor, start/end dates and log describe one e-invoice processing run,
        /// alongside EInvoiceProcessStamp.
        /// </summary>
        public string EInvoiceProcessName { get; set; }
        public string EInvoiceProcessBy { get; set; }
        public DateTime EInvoiceProcessStartDate { get; set; }
        public DateTime EInvoiceProcessEndDate { get; set; }
        public string EInvoiceProcessLog { get; set; }
        public string EInvoiceSEPSelfServiceUrl { get; set; }
        public string AcEInvoiceDocumentOverallFlowID { get; set; }
        /// <summary>
        /// These are descriptions for the matching ID fields above and hold display text only.
        /// </summary>
        public string AcEInvoiceAddressStateDesc_Supplier { get; set; }
        public string AcEInvoiceAddressStateDesc_Buyer { get; set; }
        public string AcEInvoiceAddressStateDesc_ShippingRecipient { get; set; }
        public string AcEInvoiceDocumentTypeDesc { get; set; }
        public string AcEInvoicePaymentModeDesc { get; set; }
        public string AcEInvoiceItemTaxTypeDesc_Document { get; set; }
        /// <summary>
        /// The match type, document number and reference number are free text with no rule here
        /// about which must be set together.
        /// </summary>
        public string EInvoiceMatchType { get; set; }
        public string EInvoiceMatchDocumentNo { get; set; }
        public string EInvoiceMatchReferenceNumber { get; set; }


    }

    #endregion

    /// <summary>
    /// Result of preparing detail lines. Both lists start as null, not empty, until assigned. A
    /// failure is reported as text in ErrorInPreparationOfDetail instead of an exception.
    /// </summary>
    public class PrepareDetailRecords
    {
        /// <summary>
        /// This is null until assigned, so iterating it on a fresh object throws.
        /// </summary>
        public List<AcCusCreditNoteD> CusCreditNoteDetails { get; set; }
        /// <summary>
        /// The invoice detail type is named in full because it lives in another namespace from
        /// AcCusCreditNoteD.
        /// </summary>
        public List<JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Invoice.AcCusInvoiceD> CusInvoiceDetails { get; set; }
        /// <summary>
        /// As a string, this is null on a new object. string.IsNullOrEmpty treats both null and an
        /// empty string as no message.
        /// </summary>
        public string ErrorInPreparationOfDetail { get; set; }
    }
}
