/*
 * Holds one customer invoice master record as plain properties with no methods and no
 * initializers. It covers document amounts in document and local currency with GST splits, account
 * codes, ship-to and audit fields, and supplier, buyer and shipping-recipient registration and
 * address data. It also holds payment and customs details, the request, response and error fields
 * of e-invoice submission, get-submission and cancel calls, process fields and service mileage
 * fields. Because nothing is initialized, a new instance has numbers at 0, all strings at null and
 * every DateTime at DateTime.MinValue until a caller sets them.
 */
using System;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.Invoice
{
    /// <summary>
    /// CreditNoteHeader uses DateTime? for CreateDate, but every date here is non-nullable. Code
    /// reading this class therefore cannot tell an unset date from one set to DateTime.MinValue.
    /// </summary>
    public class AcCusInvoiceM
    {
        /// <summary>
        /// Seven strings are non-nullable: this key, AcCustomerID, AcLocationID, AcTermID,
        /// AcSalesmanID, AcCurrencyID and IsCancel. They have no initializer, so they are null on a
        /// new instance despite their declared type.
        /// </summary>
        public string AcCusInvoiceMID { get; set; }
        public string AcCustomerID { get; set; }
        public string AcLocationID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string AcTermID { get; set; }
        public string AcSalesmanID { get; set; }
        /// <summary>
        /// The document totals are independent properties. Nothing here sums line amounts into them
        /// or keeps one in step with another.
        /// </summary>
        public decimal DocumentItemGrossTotal { get; set; }
        public decimal DocumentItemDiscountTotal { get; set; }
        public decimal DocumentItemTotalPrice { get; set; }
        public decimal DocumentDiscountType { get; set; }
        public decimal DocumentDiscountAmount { get; set; }
        public decimal DocumentNetAmount { get; set; }
        public decimal DocumentCentBalance { get; set; }
        public decimal DocumentFinalAmount { get; set; }
        public string AcCurrencyID { get; set; }
        /// <summary>
        /// CurrencyRate starts at 0. The Local amounts that follow are separate fields and are not
        /// derived from it here, so changing the rate leaves them as they were.
        /// </summary>
        public decimal CurrencyRate { get; set; }
        public decimal DocumentLocalItemTotalPrice { get; set; }
        public decimal DocumentLocalDiscountAmount { get; set; }
        public decimal DocumentLocalNetAmount { get; set; }
        public decimal DocumentLocalCentBalance { get; set; }
        public decimal DocumentLocalFinalAmount { get; set; }
        public string? RefDocumentNo { get; set; }
        public string? DocumentRemark { get; set; }
        public string? ExtraRemark1 { get; set; }
        public string? ExtraRemark2 { get; set; }
        public string? ExtraRemark3 { get; set; }
        public string? ExtraRemark4 { get; set; }
        public string? DocumentNote { get; set; }
        /// <summary>
        /// IsCancel is a string flag. The class limits neither its values nor those of the other
        /// Is-prefixed strings such as IsEnableGST, IsRoundCent or IsConsolidatedEInvoice.
        /// </summary>
        public string IsCancel { get; set; }
        public string? DocumentYourReference { get; set; }
        public string? ShipToRemark { get; set; }
        public string? ShipToShipVia { get; set; }
        /// <summary>
        /// The ShipTo fields hold flat address, phone, fax and contact text with no shared Address
        /// object, unlike CreditNoteHeader's AddressInfo.
        /// </summary>
        public string? ShipToAddress1 { get; set; }
        public string? ShipToAddress2 { get; set; }
        public string? ShipToAddress3 { get; set; }
        public string? ShipToAddress4 { get; set; }
        public string? ShipToPhone1 { get; set; }
        public string? ShipToPhone2 { get; set; }
        public string? ShipToFax { get; set; }
        public string? ShipToContact1 { get; set; }
        public string? ShipToContact2 { get; set; }
        public string? ShipToAttention { get; set; }
        /// <summary>
        /// CreateDate and EditDate hold DateTime.MinValue until set, while CreateBy and EditBy
        /// start null.
        /// </summary>
        public string? CreateBy { get; set; }
        public DateTime CreateDate { get; set; }
        public string? EditBy { get; set; }
        public DateTime EditDate { get; set; }
        /// <summary>
        /// Stamp is a plain int with no logic attached here, and it starts at 0.
        /// </summary>
        public int Stamp { get; set; }
        public string? AcCountryID { get; set; }
        public string? AcCompanyID { get; set; }
        public string? IsEnableGST { get; set; }
        /// <summary>
        /// The WithGST and WithoutGST pairs and DocumentItemGSTAmount are set separately. No
        /// property computes one from the others.
        /// </summary>
        public decimal DocumentItemGrossTotalWithGST { get; set; }
        public decimal DocumentItemGrossTotalWithoutGST { get; set; }
        public decimal DocumentItemDiscountAmountWithGST { get; set; }
        public decimal DocumentItemDiscountAmountWithoutGST { get; set; }
        public decimal DocumentItemTotalPriceWithGST { get; set; }
        public decimal DocumentItemTotalPriceWithoutGST { get; set; }
        public decimal DocumentItemGSTAmount { get; set; }
        public decimal DocumentItemLocalGSTAmount { get; set; }
        /// <summary>
        /// The local item totals match the document-currency ones by name only. No conversion with
        /// CurrencyRate happens in this class.
        /// </summary>
        public decimal DocumentLocalItemGrossTotal { get; set; }
        public decimal DocumentLocalItemGrossTotalWithGST { get; set; }
        public decimal DocumentLocalItemGrossTotalWithoutGST { get; set; }
        public decimal DocumentLocalItemDiscountTotalWithGST { get; set; }
        public decimal DocumentLocalItemDiscountTotalWithoutGST { get; set; }
        /// <summary>
        /// The account number fields and the department and job keys are nullable strings, so a
        /// record may carry none of them.
        /// </summary>
        public string? AccountNoTrade { get; set; }
        public string? AcAccountDepartmentID { get; set; }
        public string? AcAccountJobID { get; set; }
        public string? AccountNoDiscount { get; set; }
        public string? AccountNoTax { get; set; }
        public string? IsDepositTransaction { get; set; }
        /// <summary>
        /// AcCusSalesOrderMID is a nullable key, and nothing here checks it against any other
        /// record.
        /// </summary>
        public string? AcCusSalesOrderMID { get; set; }
        public string? IsRoundCent { get; set; }
        public string? ExportDeclarationNumber { get; set; }
        public string? SubCompanyIsImport { get; set; }
        public string? SubCompanyActionBy { get; set; }
        /// <summary>
        /// SubCompanyActionDate is non-nullable, so it reads DateTime.MinValue while
        /// SubCompanyActionBy is still null.
        /// </summary>
        public DateTime SubCompanyActionDate { get; set; }
        public string? IsEnableSVT { get; set; }
        public string? IsEnableSLT { get; set; }
        public string? SSTExemptionCertNumber { get; set; }
        public string? AcShippingMethodID { get; set; }
        public string? IsEnableEInvoiceMYS { get; set; }
        public string? AcEInvoiceDocumentFlowID { get; set; }
        public string? AcEInvoiceDocumentStatusID { get; set; }
        public string? AcEInvoiceDocumentOverallStatusID { get; set; }
        /// <summary>
        /// Each From/To pair is two separate DateTime fields. Nothing here requires From to come
        /// before To, and an unset pair reads DateTime.MinValue at both ends.
        /// </summary>
        public DateTime ConsolidatedEInvoiceEligibleSubmitDateFrom { get; set; }
        public DateTime ConsolidatedEInvoiceEligibleSubmitDateTo { get; set; }
        public DateTime ConsolidatedEInvoiceScheduledSubmitDate { get; set; }
        public DateTime EInvoiceEligibleSubmitDateFrom { get; set; }
        public DateTime EInvoiceEligibleSubmitDateTo { get; set; }
        public DateTime EInvoiceEligibleScheduledSubmitDate { get; set; }
        public DateTime EInvoiceEligibleRequestRejectDateFrom { get; set; }
        public DateTime EInvoiceEligibleRequestRejectDateTo { get; set; }
        public DateTime EInvoiceEligibleCancelDateFrom { get; set; }
        public DateTime EInvoiceEligibleCancelDateTo { get; set; }
        public string? IsConsolidatedEInvoice { get; set; }
        public string? EInvoiceDocumentNumber_Consolidated { get; set; }
        /// <summary>
        /// The supplier registration fields mirror the buyer ones that follow. There is one field
        /// per registration type (NRIC, PASSPORT, BRN, ARMY) rather than a single value chosen by
        /// EInvoiceSupplierRegType.
        /// </summary>
        public string? EInvoiceRegName_Supplier { get; set; }
        public string? EInvoiceRegName_Buyer { get; set; }
        public string? EInvoiceRegTIN_Supplier { get; set; }
        public string? EInvoiceRegNumber_Supplier { get; set; }
        public string? EInvoiceSupplierIsMalaysian { get; set; }
        public string? EInvoiceSupplierRegType { get; set; }
        public string? EInvoiceSupplierRegNumber_NRIC { get; set; }
        public string? EInvoiceSupplierRegNumber_PASSPORT { get; set; }
        public string? EInvoiceSupplierRegNumber_BRN { get; set; }
        public string? EInvoiceSupplierRegNumber_ARMY { get; set; }
        public string? EInvoiceRegSSTNumber_Supplier { get; set; }
        public string? EInvoiceRegTourismTaxRegNumber_Supplier { get; set; }
        public string? EInvoiceRegEmail_Supplier { get; set; }
        public string? AcEInvoiceSupplierMSICID_Supplier { get; set; }
        public string? EInvoiceRegBusinessActivityDescription_Supplier { get; set; }
        public string? EInvoiceRegTIN_Buyer { get; set; }
        public string? EInvoiceRegNumber_Buyer { get; set; }
        public string? EInvoiceBuyerIsMalaysian { get; set; }
        public string? EInvoiceBuyerRegType { get; set; }
        public string? EInvoiceBuyerRegNumber_NRIC { get; set; }
        public string? EInvoiceBuyerRegNumber_PASSPORT { get; set; }
        public string? EInvoiceBuyerRegNumber_BRN { get; set; }
        public string? EInvoiceBuyerRegNumber_ARMY { get; set; }
        public string? EInvoiceRegSSTNumber_Buyer { get; set; }
        public string? EInvoiceRegEmail_Buyer { get; set; }
        /// <summary>
        /// Address lines run from 0 to 2 for supplier, buyer and shipping recipient alike. State
        /// and country are held as keys rather than text.
        /// </summary>
        public string? EInvoiceAddressLine0_Supplier { get; set; }
        public string? EInvoiceAddressLine1_Supplier { get; set; }
        public string? EInvoiceAddressLine2_Supplier { get; set; }
        public string? EInvoiceAddressPostalZone_Supplier { get; set; }
        public string? EInvoiceAddressCityName_Supplier { get; set; }
        public string? AcEInvoiceAddressStateID_Supplier { get; set; }
        public string? AcEInvoiceAddressCountryID_Supplier { get; set; }
        public string? EInvoiceAddressLine0_Buyer { get; set; }
        public string? EInvoiceAddressLine1_Buyer { get; set; }
        public string? EInvoiceAddressLine2_Buyer { get; set; }
        public string? EInvoiceAddressPostalZone_Buyer { get; set; }
        public string? EInvoiceAddressCityName_Buyer { get; set; }
        public string? AcEInvoiceAddressStateID_Buyer { get; set; }
        public string? AcEInvoiceAddressCountryID_Buyer { get; set; }
        public string? EInvoiceRegContactNumber_Supplier { get; set; }
        public string? EInvoiceRegContactNumber_Buyer { get; set; }
        public string? EInvoiceVersion { get; set; }
        public string? AcEInvoiceDocumentTypeID { get; set; }
        public string? EInvoiceDocumentNumber { get; set; }
        public string? EInvoiceValidationUUID_Original { get; set; }
        public string? EInvoiceCancelReason { get; set; }
        /// <summary>
        /// EInvoiceDate and EInvoiceDateTime are separate fields, and nothing here keeps the date
        /// part of one equal to the other. The same holds for the validation and prepayment date
        /// pairs.
        /// </summary>
        public DateTime EInvoiceDate { get; set; }
        public DateTime EInvoiceDateTime { get; set; }
        public string? EInvoiceIssuerDigitalSignature { get; set; }
        public string? AcEInvoiceCurrencyID { get; set; }
        /// <summary>
        /// EInvoiceCurrencyRate is independent of CurrencyRate, and both start at 0.
        /// </summary>
        public decimal EInvoiceCurrencyRate { get; set; }
        public string? AcEInvoiceBillingFrequencyID { get; set; }
        public DateTime EInvoiceBillingPeriodStartDate { get; set; }
        public DateTime EInvoiceBillingPeriodEndDate { get; set; }
        /// <summary>
        /// These per-tax-type fields hold one value each. The record therefore stores figures for a
        /// single tax type, the one named by AcEInvoiceItemTaxTypeID_Document.
        /// </summary>
        public string? AcEInvoiceItemTaxTypeID_Document { get; set; }
        public decimal EInvoiceDocumentTaxAmountPerTaxType { get; set; }
        public decimal EInvoiceDocumentTotalTaxableAmountPerTaxType { get; set; }
        public string? EInvoiceDocumentTaxExemptionDetails { get; set; }
        public decimal EInvoiceDocumentAmountExemptedFromTax { get; set; }
        /// <summary>
        /// The e-invoice totals are separate from the Document totals above. Nothing here copies
        /// between them or compares them.
        /// </summary>
        public decimal EInvoiceTotalExcludingTax { get; set; }
        public decimal EInvoiceTotalIncludingTax { get; set; }
        public decimal EInvoiceTotalNetAmount { get; set; }
        public decimal EInvoiceTotalDiscountValue { get; set; }
        public decimal EInvoiceTotalFeeChargeAmount { get; set; }
        public decimal EInvoiceTotalTaxAmount { get; set; }
        public decimal EInvoiceTotalPayableAmount { get; set; }
        /// <summary>
        /// EInvoiceRoundingAmount sits apart from DocumentCentBalance and DocumentLocalCentBalance,
        /// and each is set on its own.
        /// </summary>
        public decimal EInvoiceRoundingAmount { get; set; }
        public string? AcEInvoicePaymentModeID { get; set; }
        public string? EInvoiceSupplierBankAccountNumber { get; set; }
        public string? EInvoicePaymentTerms { get; set; }
        public decimal EInvoicePrePaymentAmount { get; set; }
        public DateTime EInvoicePrePaymentDate { get; set; }
        public DateTime EInvoicePrePaymentDateTime { get; set; }
        public string? EInvoicePrePaymentReferenceNumber { get; set; }
        public string? EInvoiceBillReferenceNumber { get; set; }
        /// <summary>
        /// No code here ties these two Is-prefixed strings to the shipping recipient fields below.
        /// The recipient fields are filled or left null independently.
        /// </summary>
        public string? EInvoiceIsShippingRecipientApplicable { get; set; }
        public string? EInvoiceIsBillingSameAsShipping { get; set; }
        public string? EInvoiceShippingRecipientName { get; set; }
        public string? EInvoiceShippingRecipientAddressLine0 { get; set; }
        public string? EInvoiceShippingRecipientAddressLine1 { get; set; }
        public string? EInvoiceShippingRecipientAddressLine2 { get; set; }
        public string? EInvoiceShippingRecipientAddressPostalZone { get; set; }
        public string? EInvoiceShippingRecipientAddressCityName { get; set; }
        public string? AcEInvoiceAddressStateID_ShippingRecipient { get; set; }
        public string? AcEInvoiceAddressCountryID_ShippingRecipient { get; set; }
        public string? EInvoiceShippingRecipientTIN { get; set; }
        public string? EInvoiceShippingRecipientRegNumber { get; set; }
        public string? EInvoiceShippingRecipientIsMalaysian { get; set; }
        public string? EInvoiceShippingRecipientRegType { get; set; }
        public string? EInvoiceShippingRecipientRegNumber_NRIC { get; set; }
        public string? EInvoiceShippingRecipientRegNumber_PASSPORT { get; set; }
        public string? EInvoiceShippingRecipientRegNumber_BRN { get; set; }
        public string? EInvoiceShippingRecipientRegNumber_ARMY { get; set; }
        /// <summary>
        /// The customs and trade fields are nullable free-text strings with no format check here.
        /// </summary>
        public string? EInvoiceCustomsFormReferenceNumber { get; set; }
        public string? EInvoiceIncoterms { get; set; }
        public string? EInvoiceFreeTradeAgreement { get; set; }
        public string? EInvoiceAuthorisationNumberForCertifiedExporter { get; set; }
        public string? EInvoiceCustomsFormNo2ReferenceNumber { get; set; }
        public decimal EInvoiceAdditionalDiscountAmount { get; set; }
        public decimal EInvoiceAdditionalFeeAmount { get; set; }
        /// <summary>
        /// EInvoiceOtherChargesIsEnabled is a string, and EInvoiceOtherChargesAmount starts at 0
        /// whatever that flag holds.
        /// </summary>
        public string? EInvoiceOtherChargesIsEnabled { get; set; }
        public decimal EInvoiceOtherChargesAmount { get; set; }
        public string? EInvoiceOtherChargesReason { get; set; }
        /// <summary>
        /// The submission identifiers and rejection details all start null. A record that has not
        /// been through a submission reads null for each of them.
        /// </summary>
        public string? EInvoiceSubmissionUUID { get; set; }
        public string? EInvoiceValidationUUID { get; set; }
        public DateTime EInvoiceValidationDateTime { get; set; }
        public DateTime EInvoiceValidationDate { get; set; }
        public string? EInvoiceValidationLink { get; set; }
        public string? EInvoiceSubmissionDocumentUUID { get; set; }
        public string? EInvoiceSubmissionDocumentInvoiceCodeNumber { get; set; }
        public string? EInvoiceSubmissionDocumentIsRejected { get; set; }
        public string? EInvoiceSubmissionDocumentRejectedErrorCode { get; set; }
        public string? EInvoiceSubmissionDocumentRejectedErrorMessage { get; set; }
        public string? EInvoiceSubmissionDocumentRejectedErrorTarget { get; set; }
        public string? EInvoiceSubmissionDocumentRejectedErrorDetails { get; set; }
        /// <summary>
        /// The submission, get-submission and cancel groups each have the same twelve fields. These
        /// are request date, by and body; response date, by and body; an error flag; and HTTP
        /// status, code, message, target and details strings.
        /// </summary>
        public DateTime EInvoiceSubmissionRequestDate { get; set; }
        public string? EInvoiceSubmissionRequestBy { get; set; }
        public string? EInvoiceSubmissionRequestBody { get; set; }
        public DateTime EInvoiceSubmissionResponseDate { get; set; }
        public string? EInvoiceSubmissionResponseBy { get; set; }
        public string? EInvoiceSubmissionResponseBody { get; set; }
        public string? EInvoiceSubmissionResponseIsError { get; set; }
        /// <summary>
        /// The HTTP status code is held as a string, not an int, in all three groups.
        /// </summary>
        public string? EInvoiceSubmissionResponseErrorHttpStatusCode { get; set; }
        public string? EInvoiceSubmissionResponseErrorCode { get; set; }
        public string? EInvoiceSubmissionResponseErrorMessage { get; set; }
        public string? EInvoiceSubmissionResponseErrorTarget { get; set; }
        public string? EInvoiceSubmissionResponseErrorDetails { get; set; }
        public DateTime EInvoiceGetSubmissionRequestDate { get; set; }
        public string? EInvoiceGetSubmissionRequestBy { get; set; }
        public string? EInvoiceGetSubmissionRequestBody { get; set; }
        public DateTime EInvoiceGetSubmissionResponseDate { get; set; }
        public string? EInvoiceGetSubmissionResponseBy { get; set; }
        public string? EInvoiceGetSubmissionResponseBody { get; set; }
        public string? EInvoiceGetSubmissionResponseIsError { get; set; }
        public string? EInvoiceGetSubmissionResponseErrorHttpStatusCode { get; set; }
        public string? EInvoiceGetSubmissionResponseErrorCode { get; set; }
        public string? EInvoiceGetSubmissionResponseErrorMessage { get; set; }
        public string? EInvoiceGetSubmissionResponseErrorTarget { get; set; }
        public string? EInvoiceGetSubmissionResponseErrorDetails { get; set; }
        /// <summary>
        /// The output fields hold one set of document values.
        /// EInvoiceGetSubmissionOutputDocumentCount can exceed 1, but the record has room for only
        /// a single document's output fields.
        /// </summary>
        public string? EInvoiceGetSubmissionOutputSubmissionUUID { get; set; }
        public int EInvoiceGetSubmissionOutputDocumentCount { get; set; }
        public DateTime EInvoiceGetSubmissionOutputDateTimeReceived { get; set; }
        public string? EInvoiceGetSubmissionOutputOverallStatus { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentUUID { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentSubmissionUUID { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentLongID { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentInternalID { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentTypeName { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentTypeVersionName { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentIssuerTIN { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentIssuerName { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentReceiverID { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentReceiverName { get; set; }
        public DateTime EInvoiceGetSubmissionOutputDocumentDateTimeIssued { get; set; }
        public DateTime EInvoiceGetSubmissionOutputDocumentDateTimeReceived { get; set; }
        public DateTime EInvoiceGetSubmissionOutputDocumentDateTimeValidated { get; set; }
        /// <summary>
        /// The output amounts are decimals starting at 0. They are not compared with the Document
        /// or EInvoice totals here.
        /// </summary>
        public decimal EInvoiceGetSubmissionOutputDocumentTotalSales { get; set; }
        public decimal EInvoiceGetSubmissionOutputDocumentTotalDiscount { get; set; }
        public decimal EInvoiceGetSubmissionOutputDocumentNetAmount { get; set; }
        public decimal EInvoiceGetSubmissionOutputDocumentTotal { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentStatus { get; set; }
        public DateTime EInvoiceGetSubmissionOutputCancelDateTime { get; set; }
        public DateTime EInvoiceGetSubmissionOutputRejectRequestDateTime { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentStatusReason { get; set; }
        public string? EInvoiceGetSubmissionOutputDocumentCreatedByUserID { get; set; }
        public DateTime EInvoiceCancelRequestDate { get; set; }
        public string? EInvoiceCancelRequestBy { get; set; }
        public string? EInvoiceCancelRequestBody { get; set; }
        public DateTime EInvoiceCancelResponseDate { get; set; }
        public string? EInvoiceCancelResponseBy { get; set; }
        public string? EInvoiceCancelResponseBody { get; set; }
        public string? EInvoiceCancelResponseIsError { get; set; }
        public string? EInvoiceCancelResponseErrorHttpStatusCode { get; set; }
        public string? EInvoiceCancelResponseErrorCode { get; set; }
        public string? EInvoiceCancelResponseErrorMessage { get; set; }
        public string? EInvoiceCancelResponseErrorTarget { get; set; }
        public string? EInvoiceCancelResponseErrorDetails { get; set; }
        /// <summary>
        /// The process stamp, name, by, start and end dates and log are single fields, not a list.
        /// Recording another process run means overwriting them.
        /// </summary>
        public int EInvoiceProcessStamp { get; set; }
        public string? EInvoiceProcessName { get; set; }
        public string? EInvoiceProcessBy { get; set; }
        public DateTime EInvoiceProcessStartDate { get; set; }
        public DateTime EInvoiceProcessEndDate { get; set; }
        public string? EInvoiceProcessLog { get; set; }
        public string? EInvoiceSEPSelfServiceUrl { get; set; }
        public string? EInvoiceMatchType { get; set; }
        public string? EInvoiceMatchDocumentNo { get; set; }
        public string? EInvoiceMatchReferenceNumber { get; set; }
        /// <summary>
        /// The mileage fields are ints starting at 0. Nothing here requires CurrentMileage to be at
        /// least PreviousMileage, or NextServiceMileage to be above either.
        /// </summary>
        public int PreviousMileage { get; set; }
        public int CurrentMileage { get; set; }
        /// <summary>
        /// IsPresetNextServiceDate is a string flag. NextServiceDate holds DateTime.MinValue
        /// whenever it is unset, whatever the flag says.
        /// </summary>
        public string? IsPresetNextServiceDate { get; set; }
        public DateTime NextServiceDate { get; set; }
        public string? AcWSMechanicID { get; set; }
        public int NextServiceMileage { get; set; }
        /// <summary>
        /// EInvoicePeppolReceiverID is a nullable string with no initializer, so it is null until
        /// set.
        /// </summary>
        public string? EInvoicePeppolReceiverID { get; set; }
    }
}
