/*
 * Declares two header records, one for a customer sales order and one for a customer invoice. Each
 * is made only of public auto-properties, with no constructor, logic or validation. Neither class
 * derives from the other. They share most property names, so moving data between them means
 * copying it property by property. Related values are never derived from one another here: local
 * and currency amounts, WithGST and WithoutGST splits, totals, and ID and description pairs all
 * keep whatever the caller assigns. Until assigned, strings are null, numbers are 0 and dates are
 * DateTime.MinValue.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web;
/// <summary>
/// Sales order header. It has DeliveryDate, IsOutstanding and the deposit totals, which the invoice
/// header lacks. It lacks the invoice header's match amounts, e-invoice fields and next-service
/// fields.
/// </summary>
public class CustomerSalesOrderHeader
{
    /// <summary>
    /// An int, unlike the decimal amounts that follow, so a value taken from one of them needs an
    /// explicit cast and loses its fractional part.
    /// </summary>
    public int TotalDocAmount { get; set; }
    public decimal TotalFinalDocAmount { get; set; }
    public string? DocumentNumber { get; set; }
    public string? AcCustomerID { get; set; }
    public string? AcLocationID { get; set; }
    /// <summary>
    /// A non-nullable DateTime, so an unassigned date cannot be told apart from one set to
    /// DateTime.MinValue.
    /// </summary>
    public DateTime DocumentDate { get; set; }
    public string? AcTermID { get; set; }
    public string? AcSalesmanID { get; set; }
    /// <summary>
    /// Present only on this class; nothing copies it from or to DocumentDate.
    /// </summary>
    public DateTime DeliveryDate { get; set; }
    public decimal DocumentItemGrossTotal { get; set; }
    public decimal DocumentItemDiscountTotal { get; set; }
    public decimal DocumentItemTotalPrice { get; set; }
    /// <summary>
    /// A free string; no set of allowed values is enforced here, so code that branches on it must
    /// match the exact text.
    /// </summary>
    public string? DocumentDiscountType { get; set; }
    public decimal DocumentDiscountAmount { get; set; }
    /// <summary>
    /// The net, cent-balance and final amounts are separate stored values; changing one does not
    /// update the others.
    /// </summary>
    public decimal DocumentNetAmount { get; set; }
    public decimal DocumentCentBalance { get; set; }
    public decimal DocumentFinalAmount { get; set; }
    public string? AcCurrencyID { get; set; }
    /// <summary>
    /// Stays 0 unless assigned. The DocumentLocal* amounts below are stored on their own rather
    /// than computed from this rate and the currency amounts.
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
    /// Yes/no style values on these headers are strings, not bools, so null and any text are
    /// accepted; comparing with == is ordinal and case-sensitive.
    /// </summary>
    public string? IsCancel { get; set; }
    public string? DocumentYourReference { get; set; }
    public string? ShipToRemark { get; set; }
    public string? ShipToShipVia { get; set; }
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
    public string? CreateBy { get; set; }
    public DateTime CreateDate { get; set; }
    public string? EditBy { get; set; }
    public DateTime EditDate { get; set; }
    /// <summary>
    /// A plain int with no increment logic here; whatever the caller sets is kept.
    /// </summary>
    public int Stamp { get; set; }
    public string? AcCompanyID { get; set; }
    /// <summary>
    /// IsEnableGST is a string flag and nothing ties it to the GST amount fields; those can hold
    /// non-zero values whatever the flag says.
    /// </summary>
    public string? IsEnableGST { get; set; }
    /// <summary>
    /// Each WithGST and WithoutGST pair is stored independently; their sum is not checked against
    /// DocumentItemGrossTotal or any other total.
    /// </summary>
    public decimal DocumentItemGrossTotalWithGST { get; set; }
    public decimal DocumentItemGrossTotalWithoutGST { get; set; }
    public decimal DocumentItemDiscountAmountWithGST { get; set; }
    public decimal DocumentItemDiscountAmountWithoutGST { get; set; }
    public decimal DocumentItemTotalPriceWithGST { get; set; }
    public decimal DocumentItemTotalPriceWithoutGST { get; set; }
    public decimal DocumentItemGSTAmount { get; set; }
    /// <summary>
    /// The local GST amount is not derived from DocumentItemGSTAmount and CurrencyRate.
    /// </summary>
    public decimal DocumentItemLocalGSTAmount { get; set; }
    public decimal DocumentLocalItemGrossTotal { get; set; }
    public decimal DocumentLocalItemGrossTotalWithGST { get; set; }
    public decimal DocumentLocalItemGrossTotalWithoutGST { get; set; }
    public decimal DocumentLocalItemDiscountTotalWithGST { get; set; }
    public decimal DocumentLocalItemDiscountTotalWithoutGST { get; set; }
    /// <summary>
    /// Account, department and job identifiers are kept as strings; their matching Desc properties
    /// further down are separate fields that the caller must fill in to stay consistent.
    /// </summary>
    public string? AcAccountDepartmentID { get; set; }
    public string? AcAccountJobID { get; set; }
    public string? AccountNoTrade { get; set; }
    public string? AccountNoDiscount { get; set; }
    public string? AccountNoTax { get; set; }
    public string? AcCountryID { get; set; }
    public string? IsDepositTransaction { get; set; }
    public string? IsRoundCent { get; set; }
    public string? ExportDeclarationNumber { get; set; }
    /// <summary>
    /// Display names and descriptions sit beside the IDs they describe, but nothing here looks them
    /// up, so a changed ID leaves the old description in place.
    /// </summary>
    public string? AcCountryName { get; set; }
    public string? AcCustomerName { get; set; }
    public string? AcTermDesc { get; set; }
    public string? AcSalesmanName { get; set; }
    public string? AcLocationDesc { get; set; }
    public string? AcCompanyName { get; set; }
    public string? AccountDescTrade { get; set; }
    public string? AccountDescTax { get; set; }
    public string? AccountDescDiscount { get; set; }
    public string? AcAccountJobDesc { get; set; }
    public string? AcAccountDepartmentDesc { get; set; }
    public string? IsOutstanding { get; set; }
    /// <summary>
    /// Deposit and balance figures in local and document currency are each assigned separately; the
    /// balance is not computed as final amount minus deposits.
    /// </summary>
    public decimal TotalDepositLocalReceived { get; set; }
    public decimal DocumentLocalBalanceAmount { get; set; }
    public decimal TotalDepositReceived { get; set; }
    public decimal DocumentBalanceAmount { get; set; }
    public string? IsEnableSLT { get; set; }
    public string? IsEnableSVT { get; set; }
    public string? SSTExemptionCertNumber { get; set; }
    public string? AcShippingMethodID { get; set; }
    public string? AcShippingMethodDesc { get; set; }
    /// <summary>
    /// The IsAllow* and IsExceed* flags are strings set by the caller; nothing here compares
    /// LocalBalanceAmount with LocalCreditLimit or outstanding days with TermDays.
    /// </summary>
    public string? IsAllowExceedCreditLimit { get; set; }
    public string? IsAllowExceedCreditTerm { get; set; }
    public decimal LocalCreditLimit { get; set; }
    public decimal LocalBalanceAmount { get; set; }
    /// <summary>
    /// LongestOutstandingDate and LongestOustandingDays are independent; the day count is not
    /// calculated from the date.
    /// </summary>
    public DateTime LongestOutstandingDate { get; set; }
    public int LongestOustandingDays { get; set; }
    public string? IsExceedCreditTerm { get; set; }
    public string? IsExceedCreditLimit { get; set; }
    public int TermDays { get; set; }
    /// <summary>
    /// Mileage values are plain ints with no ordering check, so CurrentMileage may be lower than
    /// PreviousMileage.
    /// </summary>
    public int PreviousMileage { get; set; }
    public int CurrentMileage { get; set; }
    /// <summary>
    /// The mechanic ID and name pair is also held on the invoice header under the same names, so
    /// these values can be copied across directly.
    /// </summary>
    public string? AcWSMechanicID { get; set; }
    public string? AcWSMechanicName { get; set; }
}

/// <summary>
/// Invoice header. It repeats most sales order fields but drops DeliveryDate and the deposit
/// totals. It adds a sales order reference, sub-company import details, match amounts, a customer
/// nickname, a large set of e-invoice fields and next-service data.
/// </summary>
public class CustomerInvoiceHeader
{
    /// <summary>
    /// An int like its counterpart on the sales order header, while TotalFinalDocAmount is decimal.
    /// </summary>
    public int TotalDocAmount { get; set; }
    public decimal TotalFinalDocAmount { get; set; }
    public string? DocumentNumber { get; set; }
    public string? AcCustomerID { get; set; }
    public string? AcLocationID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string? AcTermID { get; set; }
    public string? AcSalesmanID { get; set; }
    public decimal DocumentItemGrossTotal { get; set; }
    public decimal DocumentItemDiscountTotal { get; set; }
    public decimal DocumentItemTotalPrice { get; set; }
    /// <summary>
    /// The same free-string discount type as on the sales order header; no value list is enforced.
    /// </summary>
    public string? DocumentDiscountType { get; set; }
    public decimal DocumentDiscountAmount { get; set; }
    public decimal DocumentNetAmount { get; set; }
    public decimal DocumentCentBalance { get; set; }
    public decimal DocumentFinalAmount { get; set; }
    public string? AcCurrencyID { get; set; }
    /// <summary>
    /// Kept apart from EInvoiceCurrencyRate further down; setting one does not set the other.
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
    public string? IsCancel { get; set; }
    public string? DocumentYourReference { get; set; }
    public string? ShipToRemark { get; set; }
    public string? ShipToShipVia { get; set; }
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
    public string? CreateBy { get; set; }
    public DateTime CreateDate { get; set; }
    public string? EditBy { get; set; }
    public DateTime EditDate { get; set; }
    /// <summary>
    /// Stamp is a plain int here too, independent from EInvoiceProcessStamp.
    /// </summary>
    public int Stamp { get; set; }
    public string? AcCompanyID { get; set; }
    public string? IsEnableGST { get; set; }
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
    public string? AcAccountDepartmentID { get; set; }
    public string? AcAccountJobID { get; set; }
    public string? AccountNoTrade { get; set; }
    public string? AccountNoDiscount { get; set; }
    public string? AccountNoTax { get; set; }
    public string? AcCountryID { get; set; }
    public string? IsDepositTransaction { get; set; }
    public string? IsRoundCent { get; set; }
    /// <summary>
    /// Held only on the invoice header, as a string reference that is not resolved to a
    /// CustomerSalesOrderHeader object.
    /// </summary>
    public string? AcCusSalesOrderMID { get; set; }
    public string? ExportDeclarationNumber { get; set; }
    /// <summary>
    /// The SubCompany import flag, actor and date are set together by the caller;
    /// SubCompanyActionDate stays DateTime.MinValue if never assigned.
    /// </summary>
    public string? SubCompanyIsImport { get; set; }
    public string? SubCompanyActionBy { get; set; }
    public DateTime SubCompanyActionDate { get; set; }
    public string? AcCountryName { get; set; }
    public string? AcCustomerName { get; set; }
    public string? AcTermDesc { get; set; }
    public string? AcSalesmanName { get; set; }
    public string? AcLocationDesc { get; set; }
    public string? AcCompanyName { get; set; }
    public string? AccountDescTrade { get; set; }
    public string? AccountDescTax { get; set; }
    public string? AccountDescDiscount { get; set; }
    public string? AcAccountJobDesc { get; set; }
    public string? AcAccountDepartmentDesc { get; set; }
    /// <summary>
    /// Match and balance amounts come in local and document-currency pairs. Neither balance is
    /// derived from a match amount, and MatchDocumentNumber is a single string, so one header holds
    /// only one match reference.
    /// </summary>
    public decimal DocumentLocalMatchAmount { get; set; }
    public decimal DocumentLocalBalanceAmount { get; set; }
    public decimal DocumentCurrencyMatchAmount { get; set; }
    public decimal DocumentCurrencyBalanceAmount { get; set; }
    public string? MatchDocumentNumber { get; set; }
    public string? IsAllowExceedCreditLimit { get; set; }
    public string? IsAllowExceedCreditTerm { get; set; }
    public decimal LocalCreditLimit { get; set; }
    public decimal LocalBalanceAmount { get; set; }
    public DateTime LongestOutstandingDate { get; set; }
    public int LongestOustandingDays { get; set; }
    public string? IsExceedCreditTerm { get; set; }
    public string? IsExceedCreditLimit { get; set; }
    public int TermDays { get; set; }
    /// <summary>
    /// Only on the invoice header, alongside AcCustomerName, and filled in separately from it.
    /// </summary>
    public string? AcCustomerNickName { get; set; }
    public string? IsEnableSLT { get; set; }
    public string? IsEnableSVT { get; set; }
    public string? SSTExemptionCertNumber { get; set; }
    public string? AcShippingMethodID { get; set; }
    public string? AcShippingMethodDesc { get; set; }
    /// <summary>
    /// This flag does not gate any of the e-invoice properties below; they can be set or read
    /// whatever its value.
    /// </summary>
    public string? IsEnableEInvoiceMYS { get; set; }
    public string? AcEInvoiceDocumentFlowID { get; set; }
    public string? AcEInvoiceDocumentStatusID { get; set; }
    public string? AcEInvoiceDocumentOverallStatusID { get; set; }
    /// <summary>
    /// Each From and To date pair is stored as given, with no check that From is on or before To;
    /// unassigned pairs are both DateTime.MinValue.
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
    /// <summary>
    /// IsConsolidatedEInvoice is a string flag, and EInvoiceDocumentNumber_Consolidated is filled
    /// in on its own; nothing links the two.
    /// </summary>
    public string? IsConsolidatedEInvoice { get; set; }
    public string? EInvoiceDocumentNumber_Consolidated { get; set; }
    /// <summary>
    /// Supplier and buyer registration, address and contact fields are told apart only by the
    /// _Supplier and _Buyer suffixes, so a copy must pair each suffix correctly.
    /// </summary>
    public string? EInvoiceRegName_Supplier { get; set; }
    public string? EInvoiceRegName_Buyer { get; set; }
    public string? EInvoiceRegTIN_Supplier { get; set; }
    public string? EInvoiceRegNumber_Supplier { get; set; }
    public string? EInvoiceSupplierRegType { get; set; }
    public string? EInvoiceRegSSTNumber_Supplier { get; set; }
    public string? EInvoiceRegTourismTaxRegNumber_Supplier { get; set; }
    public string? EInvoiceRegEmail_Supplier { get; set; }
    public string? AcEInvoiceSupplierMSICID_Supplier { get; set; }
    public string? EInvoiceRegBusinessActivityDescription_Supplier { get; set; }
    public string? EInvoiceRegTIN_Buyer { get; set; }
    public string? EInvoiceRegNumber_Buyer { get; set; }
    public string? EInvoiceBuyerRegType { get; set; }
    public string? EInvoiceRegSSTNumber_Buyer { get; set; }
    public string? EInvoiceRegEmail_Buyer { get; set; }
    public string? EInvoiceAddressLine0_Supplier { get; set; }
    public string? EInvoiceAddressLine1_Supplier { get; set; }
    public string? EInvoiceAddressLine2_Supplier { get; set; }
    public string? EInvoiceAddressPostalZone_Supplier { get; set; }
    public string? EInvoiceAddressCityName_Supplier { get; set; }
    /// <summary>
    /// State and country are stored as IDs, with the matching state descriptions kept in separate
    /// properties further down.
    /// </summary>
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
    /// <summary>
    /// The UUID properties are plain strings with no format check; the _Original one is separate
    /// from EInvoiceSubmissionUUID and EInvoiceValidationUUID.
    /// </summary>
    public string? EInvoiceValidationUUID_Original { get; set; }
    public string? EInvoiceCancelReason { get; set; }
    /// <summary>
    /// EInvoiceDate and EInvoiceDateTime are two independent values; neither is the date part of
    /// the other.
    /// </summary>
    public DateTime EInvoiceDate { get; set; }
    public DateTime EInvoiceDateTime { get; set; }
    public string? EInvoiceIssuerDigitalSignature { get; set; }
    public string? AcEInvoiceCurrencyID { get; set; }
    public decimal EInvoiceCurrencyRate { get; set; }
    public string? AcEInvoiceBillingFrequencyID { get; set; }
    public DateTime EInvoiceBillingPeriodStartDate { get; set; }
    public DateTime EInvoiceBillingPeriodEndDate { get; set; }
    /// <summary>
    /// The document-level tax type, tax amount, taxable amount and exemption are single values, so
    /// each header holds figures for one tax type only.
    /// </summary>
    public string? AcEInvoiceItemTaxTypeID_Document { get; set; }
    public decimal EInvoiceDocumentTaxAmountPerTaxType { get; set; }
    public decimal EInvoiceDocumentTotalTaxableAmountPerTaxType { get; set; }
    public string? EInvoiceDocumentTaxExemptionDetails { get; set; }
    public decimal EInvoiceDocumentAmountExemptedFromTax { get; set; }
    /// <summary>
    /// The e-invoice totals are stored individually; the payable amount is not computed from net,
    /// tax, discount, fee or rounding here.
    /// </summary>
    public decimal EInvoiceTotalExcludingTax { get; set; }
    public decimal EInvoiceTotalIncludingTax { get; set; }
    public decimal EInvoiceTotalNetAmount { get; set; }
    public decimal EInvoiceTotalDiscountValue { get; set; }
    public decimal EInvoiceTotalFeeChargeAmount { get; set; }
    public decimal EInvoiceTotalTaxAmount { get; set; }
    public decimal EInvoiceTotalPayableAmount { get; set; }
    public decimal EInvoiceRoundingAmount { get; set; }
    public string? AcEInvoicePaymentModeID { get; set; }
    public string? EInvoiceSupplierBankAccountNumber { get; set; }
    public string? EInvoicePaymentTerms { get; set; }
    /// <summary>
    /// The prepayment amount, date, date-time and reference are separate; the amount stays 0 and
    /// the dates MinValue if no prepayment is recorded.
    /// </summary>
    public decimal EInvoicePrePaymentAmount { get; set; }
    public DateTime EInvoicePrePaymentDate { get; set; }
    public DateTime EInvoicePrePaymentDateTime { get; set; }
    public string? EInvoicePrePaymentReferenceNumber { get; set; }
    public string? EInvoiceBillReferenceNumber { get; set; }
    /// <summary>
    /// Both shipping flags are strings; the shipping recipient fields below are not cleared or
    /// copied from the buyer fields whatever they say.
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
    /// <summary>
    /// The shipping recipient has its own TIN, registration number and type, stored apart from the
    /// _Buyer equivalents.
    /// </summary>
    public string? EInvoiceShippingRecipientTIN { get; set; }
    public string? EInvoiceShippingRecipientRegNumber { get; set; }
    public string? EInvoiceShippingRecipientRegType { get; set; }
    public string? EInvoiceCustomsFormReferenceNumber { get; set; }
    public string? EInvoiceIncoterms { get; set; }
    public string? EInvoiceFreeTradeAgreement { get; set; }
    public string? EInvoiceAuthorisationNumberForCertifiedExporter { get; set; }
    public string? EInvoiceCustomsFormNo2ReferenceNumber { get; set; }
    /// <summary>
    /// The additional discount and fee amounts are not folded into EInvoiceTotalDiscountValue or
    /// EInvoiceTotalFeeChargeAmount.
    /// </summary>
    public decimal EInvoiceAdditionalDiscountAmount { get; set; }
    public decimal EInvoiceAdditionalFeeAmount { get; set; }
    /// <summary>
    /// The other-charges flag, amount and reason are not tied together, so the amount can be
    /// non-zero while the flag is unset.
    /// </summary>
    public string? EInvoiceOtherChargesIsEnabled { get; set; }
    public decimal EInvoiceOtherChargesAmount { get; set; }
    public string? EInvoiceOtherChargesReason { get; set; }
    public string? EInvoiceSubmissionUUID { get; set; }
    public string? EInvoiceValidationUUID { get; set; }
    /// <summary>
    /// The validation date-time and date are assigned separately, like EInvoiceDate and
    /// EInvoiceDateTime above.
    /// </summary>
    public DateTime EInvoiceValidationDateTime { get; set; }
    public DateTime EInvoiceValidationDate { get; set; }
    public string? EInvoiceValidationLink { get; set; }
    /// <summary>
    /// The process stamp, name, actor, start and end dates and log describe one processing run; a
    /// new run replaces these values rather than adding to a history.
    /// </summary>
    public int EInvoiceProcessStamp { get; set; }
    public string? EInvoiceProcessName { get; set; }
    public string? EInvoiceProcessBy { get; set; }
    public DateTime EInvoiceProcessStartDate { get; set; }
    public DateTime EInvoiceProcessEndDate { get; set; }
    public string? EInvoiceProcessLog { get; set; }
    public string? EInvoiceSEPSelfServiceUrl { get; set; }
    public string? AcEInvoiceDocumentOverallFlowID { get; set; }
    /// <summary>
    /// The state, document type, payment mode and tax type descriptions are kept beside their IDs
    /// and are not looked up when an ID changes.
    /// </summary>
    public string? AcEInvoiceAddressStateDesc_Supplier { get; set; }
    public string? AcEInvoiceAddressStateDesc_Buyer { get; set; }
    public string? AcEInvoiceAddressStateDesc_ShippingRecipient { get; set; }
    public string? AcEInvoiceDocumentTypeDesc { get; set; }
    public string? AcEInvoicePaymentModeDesc { get; set; }
    public string? AcEInvoiceItemTaxTypeDesc_Document { get; set; }
    /// <summary>
    /// The match type and its document and reference numbers are single strings, each holding one
    /// value.
    /// </summary>
    public string? EInvoiceMatchType { get; set; }
    public string? EInvoiceMatchDocumentNo { get; set; }
    public string? EInvoiceMatchReferenceNumber { get; set; }
    public int PreviousMileage { get; set; }
    public int CurrentMileage { get; set; }
    /// <summary>
    /// IsPresetNextServiceDate is a string flag; NextServiceDate holds a value regardless and is
    /// DateTime.MinValue when unset.
    /// </summary>
    public string? IsPresetNextServiceDate { get; set; }
    public DateTime NextServiceDate { get; set; }
    public string? AcWSMechanicID { get; set; }
    public string? AcWSMechanicName { get; set; }
    /// <summary>
    /// NextServiceMileage is an int with no check against CurrentMileage.
    /// </summary>
    public int NextServiceMileage { get; set; }
}
