/*
 * Holds data in classes that have only public get/set auto-properties and no behaviour. The
 * classes cover company-wide settings, a customer record, a report layout kept as bytes, report
 * query details, company and user profiles, and the parameters and rows of a customer statement
 * listing. No class here refers to another, and no class has a method, so none of them shares
 * state or needs calls in a set order. Most yes/no options are strings rather than bool, so the
 * compiler does not check their allowed values and callers must compare text. Until assigned,
 * reference-typed properties are null and value-typed ones hold their type's default.
 */
using System;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web
{
    /// <summary>
    /// Holds company-level settings in one flat object: stock defaults, ledger account numbers,
    /// tax, e-invoice, POS, search-limit and update options. An enable flag and its companion
    /// count, date or ID are separate members that nothing here links, so changing one does not
    /// clear or check the other. A new instance has every string null, every int and double at 0,
    /// and every DateTime at DateTime.MinValue.
    /// </summary>
    public class CompanySystemSetting
    {
        /// <summary>
        /// Company key for these settings. CompProfile and ReportParamCustStatementList declare a
        /// property with the same name and type, so values can be matched across them by that name.
        /// </summary>
        public string AcCompanyID { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Text flag. NewsScrollSpeed, NewsRefreshRate and NewsSeparator are separate members and
        /// are not reset or checked when this flag changes.
        /// </summary>
        public string EnableNews { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Plain int with no range check. 0 is both the default of a fresh instance and a value
        /// that can be stored, so a speed that was never set looks the same as one set to zero.
        /// </summary>
        public int NewsScrollSpeed { get; set; } //INTEGER_INT
        public int NewsRefreshRate { get; set; } //INTEGER_INT
        public string NewsSeparator { get; set; } //STANDARD_1_string_N
        public string AcStockBrandID { get; set; } //STANDARD_1_string_N
        public string AcStockColorID { get; set; } //STANDARD_1_string_N
        public string AcStockGroupID { get; set; } //STANDARD_1_string_N
        public string AcStockCategoryID { get; set; } //STANDARD_1_string_N
        public string AcStockSizeID { get; set; } //STANDARD_1_string_N
        public string AcStockUDGroup1ID { get; set; } //STANDARD_1_string_N
        public string AcStockUDGroup2ID { get; set; } //STANDARD_1_string_N
        public string AcStockUDGroup3ID { get; set; } //STANDARD_1_string_N
        public string AcStockUOMID { get; set; } //STANDARD_1_string_N
        public string AcLocationID { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Stored as double, not decimal like the money amounts in AcCustomer and
        /// MasterDataCustStatementList. Binary floating point cannot hold most decimal fractions
        /// exactly, so 0.1 is stored as a nearby value, and mixing it with decimal amounts needs an
        /// explicit cast.
        /// </summary>
        public double GovernmentTax { get; set; } //VALUE_2_double_N
        public double ServiceTax { get; set; } //VALUE_2_double_N
        public string SmartSQLPostingAction { get; set; } //STANDARD_1_string_N
        public string SmartSQLPostingMethod { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Text flag that goes with GstEffectiveDate, GSTEffectiveToDate and GstFillingFrequency.
        /// The casing differs between those names (Gst against GST), so a case-sensitive lookup by
        /// property name, such as default reflection, must use each exact spelling.
        /// </summary>
        public string IsEnableGst { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Cannot be null, unlike the DateTime? dates on AcCustomer. A date that was never set
        /// reads as DateTime.MinValue (year 1), so code that looks for a missing date cannot test
        /// it against null.
        /// </summary>
        public DateTime GstEffectiveDate { get; set; } //DATE_DATETIME
        public string SmartSQLMemberSynchronizationIncludeNonMember { get; set; } //YESNOOption_string_N
        public string AcCostingMethodID { get; set; } //YESNOOption_string_N
        public string AcStockMatrixFormatID { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// One text flag per part named in the stock description options. These eight, plus
        /// IsStockDescription1IncludeStockArticleNo further down, make up the whole set. They are
        /// not held in a collection, so adding another part means adding another property.
        /// </summary>
        public string IsStockDescription1IncludeBrand { get; set; } //YESNOOption_string_N
        public string IsStockDescription1IncludeGroup { get; set; } //YESNOOption_string_N
        public string IsStockDescription1IncludeCategory { get; set; } //YESNOOption_string_N
        public string IsStockDescription1IncludeColor { get; set; } //YESNOOption_string_N
        public string IsStockDescription1IncludeSize { get; set; } //YESNOOption_string_N
        public string IsStockDescription1IncludeUDGroup1 { get; set; } //YESNOOption_string_N
        public string IsStockDescription1IncludeUDGroup2 { get; set; } //YESNOOption_string_N
        public string IsStockDescription1IncludeUDGroup3 { get; set; } //YESNOOption_string_N
        public string IsStockAutoGenerateBarcode { get; set; } //YESNOOption_string_N
        /// <summary>
        /// First of the ledger account number settings. Each one is an independent string, and
        /// nothing here requires any of them to be set or stops two settings from holding the same
        /// account number.
        /// </summary>
        public string AccountNoTradeDebtorControl { get; set; } //STANDARD_1_string_N
        public string AccountNoSales { get; set; } //STANDARD_1_string_N
        public string AccountNoSalesReturn { get; set; } //STANDARD_1_string_N
        public string AccountNoSalesTax { get; set; } //STANDARD_1_string_N
        public string AccountNoSalesDiscount { get; set; } //STANDARD_1_string_N
        public string AccountNoServiceCharge { get; set; } //STANDARD_1_string_N
        public string AccountNoBankCharge { get; set; } //STANDARD_1_string_N
        public string AccountNoTradeCreditorControl { get; set; } //STANDARD_1_string_N
        public string AccountNoPurchase { get; set; } //STANDARD_1_string_N
        public string AccountNoPurchaseReturn { get; set; } //STANDARD_1_string_N
        public string AccountNoPurchaseTax { get; set; } //STANDARD_1_string_N
        public string AccountNoPurchaseDiscount { get; set; } //STANDARD_1_string_N
        public string AccountNoRoundCent { get; set; } //STANDARD_1_string_N
        public string AccountNoGainOnExchange { get; set; } //STANDARD_1_string_N
        public string AccountNoLossOnExchange { get; set; } //STANDARD_1_string_N
        public string AccountNoOtherBalance { get; set; } //STANDARD_1_string_N
        public string AccountNoSalesCashCollect { get; set; } //STANDARD_1_string_N
        public string AccountNoServiceChargeGST { get; set; } //STANDARD_1_string_N
        public string AccountNoGSTDeposit { get; set; } //STANDARD_1_string_N
        public string AccountNoGSTInputControl { get; set; } //STANDARD_1_string_N
        public string AccountNoGSTOutputControl { get; set; } //STANDARD_1_string_N
        public string AccountNoGSTInputBadDebtControl { get; set; } //STANDARD_1_string_N
        public string AccountNoGSTOutputBadDebtControl { get; set; } //STANDARD_1_string_N
        public string AccountNoGSTReceivable { get; set; } //STANDARD_1_string_N
        public string AccountNoGSTPayable { get; set; } //STANDARD_1_string_N
        public string AcAccountDepartmentID { get; set; } //STANDARD_1_string_N
        public string AcAccountJobID { get; set; } //STANDARD_1_string_N
        public string IsGSTInclusive { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Plain int with no unit or range stated in this class. SVTFillingFrequency and
        /// SLTFillingFrequency below have the same shape.
        /// </summary>
        public int GstFillingFrequency { get; set; } //INTEGER_INT
        public string AcTaxIDSupplyStandardRate { get; set; } //STANDARD_1_string_N
        public string AcTaxIDSupplyZeroRate { get; set; } //STANDARD_1_string_N
        public string AcTaxIDPurchaseStandardRate { get; set; } //STANDARD_1_string_N
        public string AcTaxIDPurchaseZeroRate { get; set; } //STANDARD_1_string_N
        public string AccountNoTradeDebtorBadDebtControl { get; set; } //STANDARD_1_string_N
        public string AccountNoTradeCreditorBadDebtControl { get; set; } //STANDARD_1_string_N
        public string AccountNoBadDebt { get; set; } //STANDARD_1_string_N
        public string AcStockGLPostingID { get; set; } //STANDARD_1_string_N
        public string AcLocationIDTransit { get; set; } //STANDARD_1_string_N
        public string AccountNoPurchaseRoundCent { get; set; } //STANDARD_1_string_N
        public string AccountNoGiftRuleGST { get; set; } //STANDARD_1_string_N
        public string AccountNoDeferredGSTInput { get; set; } //STANDARD_1_string_N
        public string IsForceAcknowledgeCashSales { get; set; } //YESNOOption_string_N
        /// <summary>
        /// One rounding option string per customer document type; there are eight here.
        /// CentRoundOptionCusRefundNote is a ninth that is declared much further down, so code that
        /// handles the whole set by name must include it as well.
        /// </summary>
        public string CentRoundOptionCusQuotation { get; set; } //CENTROUNDVALUE_string_N
        public string CentRoundOptionCusSalesOrder { get; set; } //CENTROUNDVALUE_string_N
        public string CentRoundOptionCusDeliveryOrder { get; set; } //CENTROUNDVALUE_string_N
        public string CentRoundOptionCusDeliveryReturn { get; set; } //CENTROUNDVALUE_string_N
        public string CentRoundOptionCusCashSales { get; set; } //CENTROUNDVALUE_string_N
        public string CentRoundOptionCusInvoice { get; set; } //CENTROUNDVALUE_string_N
        public string CentRoundOptionCusCreditNote { get; set; } //CENTROUNDVALUE_string_N
        public string CentRoundOptionCusDebitNote { get; set; } //CENTROUNDVALUE_string_N
        public string StockCostIsDeferredCalculate { get; set; } //YESNOOption_string_N
        public string StockCostDeferredCalculateMethod { get; set; } //string_string_N
        /// <summary>
        /// Text flag that goes with PrefetchRecordCount. On a fresh instance that count is 0,
        /// whatever this flag holds.
        /// </summary>
        public string EnablePrefetchRecord { get; set; } //YESNOOption_string_N
        public int PrefetchRecordCount { get; set; } //INTEGER_INT
        public string GSTCountryID { get; set; } //STANDARD_1_string_N
        public int GSTBadDebtReliefClaimableMonths { get; set; } //INTEGER_INT
        public string GSTEnabledDeliveryOrderRules { get; set; } //YESNOOption_string_N
        public string AccountNoGSTExpenses { get; set; } //STANDARD_1_string_N
        public string AcTaxIDBankCharge { get; set; } //STANDARD_1_string_N
        public string ShowBusinessStartupWizardOnStartup { get; set; } //YESNOOption_string_N
        public string EnableStockControlByPurchaseGroup { get; set; } //YESNOOption_string_N
        public string EnableStockControlBySKU { get; set; } //YESNOOption_string_N
        public string AcTaxIDRealizedGainLoss { get; set; } //STANDARD_1_string_N
        public string AccountNoGSTNoClaimedExpenses { get; set; } //STANDARD_1_string_N
        public string EnableLocationControl { get; set; } //YESNOOption_string_N
        public string IsShowNumberingForStartMenu { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Kept as a single string. This class defines no inner structure for it.
        /// </summary>
        public string SystemMenuOptions { get; set; } //STANDARD_VERYLONG_string_N
        public string CustomerDefaultPrice { get; set; } //PRICE_2_string_N
        public string IsEnabledBatchPostingPOSCashSales { get; set; } //YESNOOption_string_N
        /// <summary>
        /// CostValue and CostCode have numeric-looking tags but are typed as strings. Callers must
        /// parse them, and parsing decimal separators depends on the culture used.
        /// </summary>
        public string CostValue { get; set; } //NUMBER_5_string_N
        public string CostCode { get; set; } //NUMBER_5_string_N
        public string EnableAuditTrail { get; set; } //YESNOOption_string_N
        public string StockPriceMarkupOption { get; set; } //STANDARD_1_string_N
        public string AcStockUOMIDDimension { get; set; } //STANDARD_1_string_N
        public string AcStockUOMIDWeight { get; set; } //STANDARD_1_string_N
        public string AcStockUOMIDWeighingType { get; set; } //STANDARD_1_string_N
        public string IsStockDescription1IncludeStockArticleNo { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Update-check settings: two option strings (this one and NewVersionNotifyOption), three
        /// notify flags and three allow flags. Each is an independent text value.
        /// </summary>
        public string AutoCheckNewVersionOption { get; set; } //AUTOCHECKNEWVERSION_string_N
        public string IsNotifyForNewVersion { get; set; } //YESNOOption_string_N
        public string IsNotifyForNewBuild { get; set; } //YESNOOption_string_N
        public string IsNotifyForNewHotfix { get; set; } //YESNOOption_string_N
        public string NewVersionNotifyOption { get; set; } //NEWVERSIONNOTIFYOPTION_string_N
        public string IsAllowedPerformUpgrade { get; set; } //YESNOOption_string_N
        public string IsAllowedPerformUpdate { get; set; } //YESNOOption_string_N
        public string IsAllowedPerformHotfix { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Flag with its own from/to dates and frequency. The two dates are separate properties, so
        /// nothing here makes from come before to. An end date left unset stays at
        /// DateTime.MinValue, which sorts before any real start date.
        /// </summary>
        public string IsEnableSVT { get; set; } //YESNOOption_string_N
        public DateTime SVTEffectiveFromDate { get; set; } //DATE_DATETIME
        public DateTime SVTEffectiveToDate { get; set; } //DATE_DATETIME
        public int SVTFillingFrequency { get; set; } //INTEGER_INT
        public string AcTaxIDServiceChargeSVT { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Has the same shape as the SVT group above: a text flag, independent from/to dates that
        /// default to DateTime.MinValue, and an int frequency that defaults to 0.
        /// </summary>
        public string IsEnableSLT { get; set; } //YESNOOption_string_N
        public DateTime SLTEffectiveFromDate { get; set; } //DATE_DATETIME
        public DateTime SLTEffectiveToDate { get; set; } //DATE_DATETIME
        public int SLTFillingFrequency { get; set; } //INTEGER_INT
        /// <summary>
        /// End date for the range that starts at GstEffectiveDate far above. The two are declared
        /// apart, so a change to one range bound can easily miss the other.
        /// </summary>
        public DateTime GSTEffectiveToDate { get; set; } //DATE_DATETIME
        public string AcTaxIDSupplySST { get; set; } //STANDARD_1_string_N
        public string AccountNoSVTOutputControl { get; set; } //STANDARD_1_string_N
        public string AccountNoSLTOutputControl { get; set; } //STANDARD_1_string_N
        public string AccountNoServiceChargeSVT { get; set; } //STANDARD_1_string_N
        public string AccountNoSVTPayable { get; set; } //STANDARD_1_string_N
        public string AccountNoSVTReceivable { get; set; } //STANDARD_1_string_N
        public string AccountNoSLTPayable { get; set; } //STANDARD_1_string_N
        public string AccountNoSLTReceivable { get; set; } //STANDARD_1_string_N
        public string IsPriceSSTExclusive { get; set; } //YESNOOption_string_N
        public string AcTaxIDPurchaseSST { get; set; } //STANDARD_1_string_N
        public string AccountNoSVTOutputControlPending { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Holds a description next to the matching AccountNo entry above. The other account
        /// settings store only the number.
        /// </summary>
        public string AccountDescSVTOutputControlPending { get; set; } //STANDARD_1_string_N
        public string IsNotAllowedChangeQtyDetailInStockTransfer { get; set; } //YESNOOption_string_N
        public string StockCostAverageNonCostInputMethod { get; set; } //string_string_N
        public string StockCostAverageCostTypeFirstEntryOfTheDay { get; set; } //STOCKCOSTAVERAGECOSTTYPEFIRSTENTRYOFTHEDAY_string_N
        public string IsEnableImportLock { get; set; } //YESNOOption_string_N
        public string IsEnableDocumentSearchHistory { get; set; } //YESNOOption_string_N
        public string IsEnablePrintControlPurchaseOrder { get; set; } //YESNOOption_string_N
        public DateTime IBankEffectiveDate { get; set; } //DATE_DATETIME
        public string Shoppe2GoVendor { get; set; } //string_string_N
        public string EnableReportCustomQuery { get; set; } //YESNOOption_string_N
        /// <summary>
        /// General search-limit flag with SearchLimitControlCount. Separate flags and counts for
        /// customer, stock and supplier appear further down. This class has no rule for which
        /// applies when both the general and a specific one are set.
        /// </summary>
        public string EnableSearchLimitControl { get; set; } //YESNOOption_string_N
        public int SearchLimitControlCount { get; set; } //INTEGER_INT
        public string IsEnforcePasswordComplexityForPOSUser { get; set; } //YESNOOption_string_N
        public string IsEnableQuantityAlertLevelOnSellForPOS { get; set; } //YESNOOption_string_N
        public string QuantityAlertLevelOnSellMethodForPOS { get; set; } //string_string_N
        public string EnableReportEmailSchedule { get; set; } //YESNOOption_string_N
        public string EnableReportBatchFileExport { get; set; } //YESNOOption_string_N
        public string EnableStockExtraField { get; set; } //YESNOOption_string_N
        public string EnablePurchaseRequestPostingInStockTransit { get; set; } //YESNOOption_string_N
        public string EnablePurchaseRequestPostingInStockTransfer { get; set; } //YESNOOption_string_N
        public string IsStockAutoGenerateStockID { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Pattern text kept next to IsStockAutoGenerateStockID. Its syntax is neither defined nor
        /// checked in this class.
        /// </summary>
        public string AutoGenerateStockIDPattern { get; set; } //STANDARD_1_string_N
        public string IsEnableCloseCounterMessageOnPOSLogout { get; set; } //YESNOOption_string_N
        public string PriceCode { get; set; } //PRICE_2_string_N
        public string IsEnablePOSNewMemberInputMemberNumber { get; set; } //YESNOOption_string_N
        public string CustomerPopUpSearchIncludeMember { get; set; } //string_string_N
        public string IsDisAllowedSaveEmptyStockDoc { get; set; } //YESNOOption_string_N
        public string IsEnableCreditLimitAndTermForSalesOrder { get; set; } //YESNOOption_string_N
        public string IsEnableItemAccumulationForPOS { get; set; } //YESNOOption_string_N
        public string WhatsappMethod { get; set; } //string_string_N
        public string IsEnablePosEReceipt { get; set; } //YESNOOption_string_N
        public string EnableCustomerLocationControl { get; set; } //YESNOOption_string_N
        public string IsEnableRFIDModuleForPOS { get; set; } //YESNOOption_string_N
        public string RFIDModuleType { get; set; } //RFIDMODULETYPE_string_N
        public string IsEnableWhatsappReportSchedule { get; set; } //YESNOOption_string_N
        public string IsEnablePOSSalesmanCustomerStockBind { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Text flag that heads the e-invoice settings: a from/to date pair, a process frequency
        /// and a day count. The dates default to DateTime.MinValue and the ints to 0 until
        /// assigned.
        /// </summary>
        public string IsEnableEInvoiceMYS { get; set; } //YESNOOption_string_N
        public DateTime EInvoiceMYSEffectiveFromDate { get; set; } //DATE_DATETIME
        public DateTime EInvoiceMYSEffectiveToDate { get; set; } //DATE_DATETIME
        public int EInvoiceMYSProcessFrequency { get; set; } //INTEGER_INT
        public int EInvoiceMYSConsolidateByDaysAfterMonth { get; set; } //INTEGER_INT
        public string CentRoundOptionCusRefundNote { get; set; } //CENTROUNDVALUE_string_N
        public string EnableSearchLimitControlCustomer { get; set; } //YESNOOption_string_N
        public string EnableSearchLimitControlStock { get; set; } //YESNOOption_string_N
        public string EnableSearchLimitControlSupplier { get; set; } //YESNOOption_string_N
        public int SearchLimitControlCountCustomer { get; set; } //INTEGER_INT
        public int SearchLimitControlCountStock { get; set; } //INTEGER_INT
        public int SearchLimitControlCountSupplier { get; set; } //INTEGER_INT
        public string CostAdvanceCalculationMethod { get; set; } //COSTADVANCECALCULATIONMETHOD_string_N
        public string AcStockUOMIDVolume { get; set; } //STANDARD_1_string_N
        public string AcStockIDMRRental { get; set; } //STANDARD_1_string_N
        public string AcStockUOMIDMRRental { get; set; } //STANDARD_1_string_N
        public string AcStockIDMRMinimumCharge { get; set; } //STANDARD_1_string_N
        public string AcStockUOMIDMRMinimumCharge { get; set; } //STANDARD_1_string_N
        public string QuantityAlertLevelOnSellBalanceTypeForPOS { get; set; } //QUANTITYALERTLEVELONSELLBALANCETYPEFORPOS_string_N
        public string IsEnableQuantityAlertLevelOnSellOfflineAllowSalesForPOS { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Audit fields. Here CreateDate and EditDate cannot be null, while AcCustomer declares
        /// them DateTime?, so code that copies between the two classes must decide what a null
        /// becomes.
        /// </summary>
        public string CreateBy { get; set; } //STANDARD_1_string_N
        public DateTime CreateDate { get; set; } //DATE_DATETIME
        public string EditBy { get; set; } //STANDARD_1_string_N
        public DateTime EditDate { get; set; } //DATE_DATETIME
        /// <summary>
        /// CompProfile also carries registration numbers, but its GST one is spelled
        /// TaxGstRegistrationNo, against TaxGSTRegistrationNo here. Case-sensitive copying by name
        /// therefore skips that pair.
        /// </summary>
        public string TaxGSTRegistrationNo { get; set; } //STANDARD_1_string_N
        public string RegistrationNo { get; set; } //STANDARD_1_string_N
        public string TaxSVTRegistrationNo { get; set; } //STANDARD_1_string_N
        public string TaxSLTRegistrationNo { get; set; } //STANDARD_1_string_N
        public string AcCurrencyID { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// E-invoice registration block. It matches AcCustomer property for property, with the same
        /// names and types, from EInvoiceRegName through AcEInvoiceAddressCountryID.
        /// AcEInvoiceAddressStateDesc exists only here, and the TIN validation fields exist only on
        /// AcCustomer.
        /// </summary>
        public string EInvoiceRegName { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceRegTIN { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegNumber { get; set; } //STANDARD_1_string_N
        public string EInvoiceIsMalaysian { get; set; } //YESNOOption_string_N
        public string EInvoiceRegType { get; set; } //EINVOICEREGTYPE_string_N
        /// <summary>
        /// Four number slots, one per type suffix, beside the single EInvoiceRegNumber. This class
        /// neither says which one goes with a given EInvoiceRegType nor keeps them in step.
        /// </summary>
        public string EInvoiceRegNumber_NRIC { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegNumber_PASSPORT { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegNumber_BRN { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegNumber_ARMY { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegSSTNumber { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegTourismTaxRegNumber { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegEmail { get; set; } //STANDARD_VERYLONG_string_N
        public string AcEInvoiceSupplierMSICID { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegBusinessActivityDescription { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceRegContactNumber { get; set; } //STANDARD_1_string_N
        public string EInvoiceAddressLine0 { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceAddressLine1 { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceAddressLine2 { get; set; } //STANDARD_1_string_N
        public string EInvoiceAddressPostalZone { get; set; } //STANDARD_1_string_N
        public string EInvoiceAddressCityName { get; set; } //STANDARD_1_string_N
        public string AcEInvoiceAddressStateID { get; set; } //STANDARD_1_string_N
        public string AcEInvoiceAddressCountryID { get; set; } //STANDARD_1_string_N
        public string AcEInvoiceAddressStateDesc { get; set; } //STANDARD_VERYLONG_string_N
        /// <summary>
        /// Rate held as a string, not a number, so it must be parsed before use, and the result
        /// depends on the culture used for parsing.
        /// </summary>
        public string CurrencyRate { get; set; } //NUMBER_12_string_N
        public int Stamp { get; set; } //INTEGER_INT
    }

    /// <summary>
    /// Customer master record: contact and billing data, membership, credit control, tax, e-receipt
    /// opt-ins, and e-invoice registration and validation data. Its dates are DateTime?, so an
    /// unset date is null, and its amounts are decimal, which keeps two-place money values exact.
    /// </summary>
    public class AcCustomer
    {
        /// <summary>
        /// Customer key. MasterDataCustStatementList has AcCustomerID and AcCustomerName with the
        /// same names and types, so those values can be matched directly.
        /// </summary>
        public string AcCustomerID { get; set; } //STANDARD_1_string_N
        public string AcCustomerName { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Plain string references to term, area and group records. Nothing here checks that a
        /// matching record exists.
        /// </summary>
        public string AcTermID { get; set; } //NONE_STANDARD_1_N
        public string AcAreaID { get; set; } //NONE_STANDARD_1_N
        public string AcCusGroupID { get; set; } //NONE_STANDARD_1_N
        public string AcCusUDGroupID { get; set; } //NONE_STANDARD_1_N
        /// <summary>
        /// Four fixed address lines rather than a collection. MasterDataCustStatementList has the
        /// same four billing lines, so copying between them goes field by field.
        /// </summary>
        public string BillingAddress1 { get; set; } //ADDRESS_1_string_N
        public string BillingAddress2 { get; set; } //ADDRESS_1_string_N
        public string BillingAddress3 { get; set; } //ADDRESS_1_string_N
        public string BillingAddress4 { get; set; } //ADDRESS_1_string_N
        public string BillingTel1 { get; set; } //STANDARD_1_string_N
        public string BillingTel2 { get; set; } //STANDARD_1_string_N
        public string BillingFax1 { get; set; } //STANDARD_1_string_N
        public string BillingFax2 { get; set; } //STANDARD_1_string_N
        public string BillingPostalCode { get; set; } //STANDARD_1_string_N
        public string BillingContact1 { get; set; } //STANDARD_1_string_N
        public string BillingContact2 { get; set; } //STANDARD_1_string_N
        public string BillingEmail { get; set; } //STANDARD_1_string_N
        public string BillingHomePage { get; set; } //STANDARD_VERYLONG_string_N
        /// <summary>
        /// Text flag rather than bool. Its default is null, so any code that compares it must
        /// handle null as well as the stored values.
        /// </summary>
        public string IsActive { get; set; } //YESNOOption_string_N
        public string Notes { get; set; } //STANDARD_VERYLONG_string_N
        public string CreateBy { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Nullable date, so null means not set. The audit dates on CompanySystemSetting cannot be
        /// null.
        /// </summary>
        public DateTime? CreateDate { get; set; } //DATE_DATETIME_N
        public string EditBy { get; set; } //STANDARD_1_string_N
        public DateTime? EditDate { get; set; } //DATE_DATETIME_N
        public int Stamp { get; set; } //INTEGER_INT
        public string AcCustomerNickName { get; set; } //STANDARD_1_string_N
        public DateTime? DateOfBirth { get; set; } //DATE_DATETIME_N
        /// <summary>
        /// The membership fields below are plain values that do not depend on this flag. Nothing
        /// here clears MemberNo, the member dates or the point totals when this flag changes.
        /// </summary>
        public string IsMember { get; set; } //YESNOOption_string_N
        public string Gender { get; set; } //GENDER_string_N
        public string MemberNo { get; set; } //STANDARD_1_string_N
        public string MobileNo { get; set; } //STANDARD_1_string_N
        public string IdentityNo { get; set; } //STANDARD_1_string_N
        public DateTime? MemberJoinDate { get; set; } //DATE_DATETIME_N
        public DateTime? MemberExpireDate { get; set; } //DATE_DATETIME_N
        public DateTime? MemberMarriageDate { get; set; } //DATE_DATETIME_N
        public string AcMemberEthnicID { get; set; } //STANDARD_1_string_N
        public string AcMemberIncomeID { get; set; } //STANDARD_1_string_N
        public string AcMemberOccupationID { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Both point figures are decimals that default to 0m. They are stored separately, and this
        /// class does no arithmetic between them.
        /// </summary>
        public decimal MemberPointBalance { get; set; } //MONEY_AMT_2
        public decimal MemberPointAccumulated { get; set; } //MONEY_AMT_2
        public string PriceCode { get; set; } //STANDARD_1_string_N
        public string AcSalesmanID { get; set; } //STANDARD_1_string_N
        public string IsGSTRegister { get; set; } //YESNOOption_string_N
        public string GSTRegisterNumber { get; set; } //STANDARD_1_string_N
        public string BusinessRegisterNumber { get; set; } //STANDARD_1_string_N
        public string AcCurrencyID { get; set; } //STANDARD_1_string_N
        public string IsAllowPrintStatement { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Two allow flags that sit beside LocalCreditLimit and LocalBalanceAmount. This class only
        /// stores these values and runs no limit check, so a balance of 1500 against a limit of
        /// 1000 is kept exactly as given.
        /// </summary>
        public string IsAllowExceedCreditTerm { get; set; } //YESNOOption_string_N
        public string IsAllowExceedCreditLimit { get; set; } //YESNOOption_string_N
        public decimal LocalCreditLimit { get; set; } //MONEY_LocalCreditLimitLocalBalanceAmount
        public decimal LocalBalanceAmount { get; set; } //MONEY_LocalCreditLimitLocalBalanceAmount
        public string AcTaxID { get; set; } //STANDARD_1_string_N
        public string IsAllowCreditSalesForPOS { get; set; } //YESNOOption_string_N
        public string MemberNotes { get; set; } //STANDARD_VERYLONG_string_N
        public string AcINCardPackageID { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Points to another customer key as text. Nothing here checks that the key exists or
        /// differs from this record's own AcCustomerID.
        /// </summary>
        public string AcCustomerIDParentID { get; set; } //STANDARD_1_string_N
        public string TaxSLTRegistrationNo { get; set; } //STANDARD_1_string_N
        public string TaxSVTRegistrationNo { get; set; } //STANDARD_1_string_N
        public string AcTaxIDSST { get; set; } //STANDARD_1_string_N
        public string SSTExemptionCertNumber { get; set; } //STANDARD_VERYLONG_string_N
        public string AcStockPriceBookMID { get; set; } //STANDARD_1_string_N
        public string WhatsAppID { get; set; } //STANDARD_VERYLONG_string_N
        /// <summary>
        /// A general e-receipt opt-in plus two per-channel opt-ins. They are independent strings,
        /// so setting the general flag does not set or clear the channel ones.
        /// </summary>
        public string IsOptInEReceipt { get; set; } //YESNOOption_string_N
        public string IsOptInPOSEReceiptByEmail { get; set; } //YESNOOption_string_N
        public string IsOptInPOSEReceiptByWhatsApp { get; set; } //YESNOOption_string_N
        /// <summary>
        /// Start of the e-invoice registration fields. They match the same block in
        /// CompanySystemSetting in name, type and order, except that this class has no
        /// AcEInvoiceAddressStateDesc.
        /// </summary>
        public string EInvoiceRegName { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceRegTIN { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegNumber { get; set; } //STANDARD_1_string_N
        public string EInvoiceIsMalaysian { get; set; } //YESNOOption_string_N
        public string EInvoiceRegType { get; set; } //EINVOICEREGTYPE_string_N
        public string EInvoiceRegNumber_NRIC { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegNumber_PASSPORT { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegNumber_BRN { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegNumber_ARMY { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegSSTNumber { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegTourismTaxRegNumber { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegEmail { get; set; } //STANDARD_VERYLONG_string_N
        public string AcEInvoiceSupplierMSICID { get; set; } //STANDARD_1_string_N
        public string EInvoiceRegBusinessActivityDescription { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceRegContactNumber { get; set; } //STANDARD_1_string_N
        public string EInvoiceAddressLine0 { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceAddressLine1 { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceAddressLine2 { get; set; } //STANDARD_1_string_N
        public string EInvoiceAddressPostalZone { get; set; } //STANDARD_1_string_N
        public string EInvoiceAddressCityName { get; set; } //STANDARD_1_string_N
        public string AcEInvoiceAddressStateID { get; set; } //STANDARD_1_string_N
        public string AcEInvoiceAddressCountryID { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// TIN validation record stored on the customer: two enable flags, a success flag, when and
        /// by whom, raw request and response bodies, a response status and a process log. All are
        /// strings except the nullable timestamp, so a fresh instance has null in each.
        /// </summary>
        public string EInvoiceIsEnabledTINValidation { get; set; } //YESNOOption_string_N
        public string EInvoiceIsEnabledAutoTINValidation { get; set; } //YESNOOption_string_N
        public string EInvoiceIsTINValidateSuccess { get; set; } //YESNOOption_string_N
        public DateTime? EInvoiceTINValidateDateTime { get; set; } //DATE_DATETIME_N
        public string EInvoiceTINValidateBy { get; set; } //STANDARD_1_string_N
        public string EInvoiceTINValidateRequestBody { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceTINValidateResponseBody { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceTINValidateResponseStatus { get; set; } //STANDARD_1_string_N
        public string EInvoiceTINValidateProcessLog { get; set; } //STANDARD_VERYLONG_string_N
        public string EInvoiceIsNotApplicable { get; set; } //YESNOOption_string_N
        public string CustomerDiscountType { get; set; } //CUSTOMERDISCOUNTTYPE_string_N
    }

    /// <summary>
    /// Pairs an object key with a report layout kept as raw bytes. The auto-property returns the
    /// same array it holds, so changing the array's contents changes it for every holder of that
    /// instance. A null array and an empty one are separate states.
    /// </summary>
    public class AcReport
    {

        public string AcObjectID { get; set; }
        public byte[] ReportFormat { get; set; }
    }

    /// <summary>
    /// Three strings about the source of report data: DataSourceName, ReportStoreProd and
    /// ReportQuery. Nothing here says which one is used when both ReportStoreProd and ReportQuery
    /// are set.
    /// </summary>
    public class ReportQueryInfo
    {
        public string DataSourceName { get; set; }
        public string ReportStoreProd { get; set; }
        public string ReportQuery { get; set; }
    }

    /// <summary>
    /// Company header data: name, registration numbers, four address lines and contact fields.
    /// AcCompanyID and AcCurrencyID share names and types with CompanySystemSetting, so those
    /// values can be matched directly.
    /// </summary>
    public class CompProfile
    {
        public string AcCompanyID { get; set; } //STANDARD_1_string_N
        public string AcCompanyName { get; set; } //STANDARD_1_string_N
        public string RegistrationNo { get; set; } //STANDARD_1_string_N
        public string TaxGstRegistrationNo { get; set; } //STANDARD_1_string_N
        public string AcCurrencyID { get; set; } //STANDARD_1_string_N
        public string Address1 { get; set; } //ADDRESS_1_string_N
        public string Address2 { get; set; } //ADDRESS_1_string_N
        public string Address3 { get; set; } //ADDRESS_1_string_N
        public string Address4 { get; set; } //ADDRESS_1_string_N
        public string Phone { get; set; } //STANDARD_1_string_N
        public string Fax { get; set; } //STANDARD_1_string_N
        public string Email { get; set; } //STANDARD_1_string_N
        public string Website { get; set; } //STANDARD_1_string_N
        public string ReportHeader { get; set; } //STANDARD_1_string_N
        public string TaxSVTRegistrationNo { get; set; } //STANDARD_1_string_N
        public string TaxSLTRegistrationNo { get; set; } //STANDARD_1_string_N
    }
    /// <summary>
    /// Minimal user identity: a key and a display name, nothing more.
    /// </summary>
    public class UserProfile
    {
        public string AcUserID { get; set; } //STANDARD_1_string_N
        public string AcUserName { get; set; } //STANDARD_1_string_N
    }
    /// <summary>
    /// Parameters for the customer statement listing. DateFrom and DateTo cannot be null, so an
    /// unassigned one reads DateTime.MinValue, and nothing here checks that DateFrom comes before
    /// DateTo.
    /// </summary>
    public class ReportParamCustStatementList
    {
        /// <summary>
        /// Free-form filter text. Its syntax is not defined in this class.
        /// </summary>
        public string FilterString { get; set; } //STANDARD_VERYLONG_string_Y
        public DateTime DateFrom { get; set; } //DATE_DATETIME
        public DateTime DateTo { get; set; } //DATE_DATETIME
        public string TermOption { get; set; } //STANDARD_1_string_N
        public string ReportTypeOption { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// IsShowAllowPrintOnly and IsSuppressZero are text flags, not bool. A null here is neither
        /// of the stored values, so callers must decide how to treat it.
        /// </summary>
        public string IsShowAllowPrintOnly { get; set; } //YESNOOption_string_N
        public string IsSuppressZero { get; set; } //YESNOOption_string_N
        public string AcCompanyID { get; set; } //STANDARD_1_string_N
    }

    /// <summary>
    /// One row of the statement listing. It holds customer, billing and term details together with
    /// one document's date, type, number and amounts, its match data, and aged balances with their
    /// titles. Nothing here computes any field from another.
    /// </summary>
    public class MasterDataCustStatementList
    {
        public string AcCusGroupID { get; set; } //STANDARD_1_string_N
        public string AcCusUDGroupID { get; set; } //STANDARD_1_string_N
        public string BillingAddress1 { get; set; } //ADDRESS_1_string_N
        public string BillingAddress2 { get; set; } //ADDRESS_1_string_N
        public string BillingAddress3 { get; set; } //ADDRESS_1_string_N
        public string BillingAddress4 { get; set; } //ADDRESS_1_string_N
        public string BillingTel1 { get; set; } //STANDARD_1_string_N
        public string BillingTel2 { get; set; } //STANDARD_1_string_N
        public string BillingFax1 { get; set; } //STANDARD_1_string_N
        public string BillingFax2 { get; set; } //STANDARD_1_string_N
        public string BillingPostalCode { get; set; } //STANDARD_1_string_N
        public string BillingContact1 { get; set; } //STANDARD_1_string_N
        public string BillingContact2 { get; set; } //STANDARD_1_string_N
        public string BillingEmail { get; set; } //STANDARD_1_string_N
        public string BillingHomePage { get; set; } //STANDARD_VERYLONG_string_N
        /// <summary>
        /// Nullable, while LocalBalanceAmount and BalanceAmount below are not. Null here means no
        /// value, whereas those two read 0 when unset.
        /// </summary>
        public decimal? TotalBalanceAmount { get; set; } //MONEY_AMT_2_N
        public string IsGSTRegister { get; set; } //YESNOOption_string_N
        public string GSTRegisterNumber { get; set; } //STANDARD_1_string_N
        public string AcAreaDesc { get; set; } //STANDARD_1_string_N
        public string DocumentRemark { get; set; } //STANDARD_1_string_N
        public string PaymentReferenceNumber { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Text form of an amount, stored apart from the number, so setting TotalBalanceAmount does
        /// not update it.
        /// </summary>
        public string TotalBalanceAmountInWord { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// ReportSection and ReportSection_Match are separate strings, and nothing here links their
        /// values.
        /// </summary>
        public string ReportSection { get; set; } //STANDARD_1_string_N
        public string CustomerSalesmanID { get; set; } //STANDARD_1_string_N
        public string CustomerSalesmanName { get; set; } //STANDARD_1_string_N
        public string CustomerTermID { get; set; } //STANDARD_1_string_N
        public string CustomerTermDesc { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Plain int that defaults to 0, so a zero here looks the same as a value that was never
        /// set.
        /// </summary>
        public int CustomerTermDays { get; set; } //INTEGER_INT
        public string MobileNo { get; set; } //STANDARD_1_string_N
        public string ReportSection_Match { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// The row holds two sets of amounts, the Local ones here and DebitAmount, CreditAmount and
        /// BalanceAmount below. This class converts neither set and derives no balance, so a debit
        /// of 100 and a credit of 40 show a balance of 60 only if whoever fills the row stores 60.
        /// </summary>
        public decimal LocalDebitAmount { get; set; } //MONEY_AMT_2
        public decimal LocalCreditAmount { get; set; } //MONEY_AMT_2
        public decimal LocalBalanceAmount { get; set; } //MONEY_AMT_2
        public string TransactionCurrencyID { get; set; } //STANDARD_1_string_N
        public string TransactionCurrencyDesc { get; set; } //STANDARD_1_string_N
        public decimal LocalCreditLimit { get; set; } //MONEY_AMT_2
        public string BusinessRegisterNumber { get; set; } //STANDARD_1_string_N
        public string AcCusGroupDesc { get; set; } //STANDARD_1_string_N
        public string AcCusUDGroupDesc { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Kept as a string, while MatchDate below is DateTime?. The two are separate, and neither
        /// is converted into the other here.
        /// </summary>
        public string ReportMatchDate { get; set; } //STANDARD_1_string_N
        public string AcTermID { get; set; } //STANDARD_1_string_N
        public string IdentityNo { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Cannot be null, so a row with no date assigned reads DateTime.MinValue.
        /// </summary>
        public DateTime DocumentDate { get; set; } //DATE_DATETIME
        public string DocumentType { get; set; } //STANDARD_1_string_N
        public string DocumentNumber { get; set; } //STANDARD_1_string_N
        public decimal DebitAmount { get; set; } //MONEY_AMT_2
        public decimal CreditAmount { get; set; } //MONEY_AMT_2
        public decimal BalanceAmount { get; set; } //MONEY_AMT_2
        public string MatchType { get; set; } //STANDARD_1_string_N
        public string MatchDocumentNo { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Nullable, so a row can hold no match date at all, unlike DocumentDate.
        /// </summary>
        public DateTime? MatchDate { get; set; } //DATE_DATETIME_N
        /// <summary>
        /// Eleven numbered aged balances plus LastAgeDayBalance make twelve buckets, each paired by
        /// name with a title below (AgeDay01Balance with AgeDay01Title). They are decimal?, so an
        /// empty bucket can be null, and C# makes 10m + null equal to null. A total across buckets
        /// must therefore use GetValueOrDefault or a null check.
        /// </summary>
        public decimal? AgeDay01Balance { get; set; } //MONEY_AMT_2_N
        public decimal? AgeDay02Balance { get; set; } //MONEY_AMT_2_N
        public decimal? AgeDay03Balance { get; set; } //MONEY_AMT_2_N
        public decimal? AgeDay04Balance { get; set; } //MONEY_AMT_2_N
        public decimal? AgeDay05Balance { get; set; } //MONEY_AMT_2_N
        public decimal? AgeDay06Balance { get; set; } //MONEY_AMT_2_N
        public decimal? AgeDay07Balance { get; set; } //MONEY_AMT_2_N
        public decimal? AgeDay08Balance { get; set; } //MONEY_AMT_2_N
        public decimal? AgeDay09Balance { get; set; } //MONEY_AMT_2_N
        public decimal? AgeDay10Balance { get; set; } //MONEY_AMT_2_N
        public decimal? AgeDay11Balance { get; set; } //MONEY_AMT_2_N
        public decimal? LastAgeDayBalance { get; set; } //MONEY_AMT_2_N
        /// <summary>
        /// Titles pair by number with the balances above. The bucket boundaries exist only as this
        /// text; no numeric limits are stored in this class.
        /// </summary>
        public string AgeDay01Title { get; set; } //STANDARD_1_string_N
        public string AgeDay02Title { get; set; } //STANDARD_1_string_N
        public string AgeDay03Title { get; set; } //STANDARD_1_string_N
        public string AgeDay04Title { get; set; } //STANDARD_1_string_N
        public string AgeDay05Title { get; set; } //STANDARD_1_string_N
        public string AgeDay06Title { get; set; } //STANDARD_1_string_N
        public string AgeDay07Title { get; set; } //STANDARD_1_string_N
        public string AgeDay08Title { get; set; } //STANDARD_1_string_N
        public string AgeDay09Title { get; set; } //STANDARD_1_string_N
        public string AgeDay10Title { get; set; } //STANDARD_1_string_N
        public string AgeDay11Title { get; set; } //STANDARD_1_string_N
        public string LastAgeDayTitle { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Customer key that ties the row to AcCustomer.AcCustomerID, with the same name and type.
        /// </summary>
        public string AcCustomerID { get; set; } //STANDARD_1_string_N
        public string AcCustomerName { get; set; } //STANDARD_1_string_N
        /// <summary>
        /// Area key only. Its description is carried separately in AcAreaDesc above.
        /// </summary>
        public string AcAreaID { get; set; } //STANDARD_1_string_N
    }
}
