/*
 * Holds one company's system settings as a flat set of properties, mostly strings, several of
 * which act as flags or option names, along with account numbers, tax IDs, effective-date ranges,
 * registration numbers and e-invoicing details. Nested enums give typed forms of some options.
 * Read-only properties and helper methods turn the stored text into those enums case-insensitively
 * and fall back to a default member for text they do not recognise. The Is...Effective methods
 * decide whether a tax or e-invoicing regime applies on a document date. They combine an enable
 * flag, an inclusive from/to date range and, for GST, SVT and SLT, a non-empty registration
 * number. Nothing is cached: each conversion or check reads the current property values, so the
 * order in which properties are set before a call does not matter.
 */
using System;
using System.Security.Claims;
using MediatR;
using Microsoft.AspNetCore.Http;

namespace JalreTro.Application.Common.Helpers.GalsaRo
{
    /// <summary>
    /// Flag-like properties are strings, not bools; where this class reads one, in the
    /// Is...Effective methods, only the exact, case-sensitive value "N" counts as off.
    /// </summary>
    public class GalsaRoCompanySystemSetting
    {
        public string AcCompanyID { get; set; }
        public string EnableNews { get; set; }
        public int NewsScrollSpeed { get; set; }
        public int NewsRefreshRate { get; set; }
        public string NewsSeparator { get; set; }

        /// <summary>
        /// Typed form of CustomerDefaultPrice, produced by CustomerDefaultPriceSelector; PriceCode
        /// is both the first member (value 0) and the fallback for unrecognised text.
        /// </summary>
        public enum CustomerDefaultPriceOption
        {
            PriceCode,
            LastSelling,
            LastSellingPQD
        }

        /// <summary>
        /// Typed form of SystemMenuOptions, produced by MySystemMenuOption; MostVisited is value 0
        /// and also the fallback.
        /// </summary>
        public enum SystemMenuOption
        {
            MostVisited,
            Bookmarks
        }

        /// <summary>
        /// Subtotal, Weight and Volume take the implicit values 0, 1 and 2, while None is pinned to
        /// 9999, so default(AdvanceCostCalculationMethod) and an unassigned field of this type are
        /// Subtotal, not None, and casting the int 9999 yields None.
        /// </summary>
        public enum AdvanceCostCalculationMethod
        {
            Subtotal,
            Weight,
            Volume,
            None = 9999
        }

        public enum SystemGSTCountryID
        {
            MYS,
            SGP
        }

        /// <summary>
        /// Values are explicit, so None is 0 and is also what default(WhatsAppMethodOption) gives;
        /// GetSystemWhatsappMethodOptions maps text onto these members.
        /// </summary>
        public enum WhatsAppMethodOption
        {
            None = 0,
            API = 1,
            Browser = 2,
        }

        /// <summary>
        /// Disabled is value 0, the default of the type, and also the result
        /// GetSystemRoundingOptions gives for any text it does not recognise.
        /// </summary>
        public enum SystemCentRoundingOptions
        {
            Disabled,
            Enabled,
            Enabled_N,
            Enforced
        }

        /// <summary>
        /// Member names are upper-case to line up with the upper-cased text
        /// GetSystemDeferredStockCostCalculateMethod compares; MANUAL is value 0 and the fallback.
        /// </summary>
        public enum SystemDeferredStockCostCalculateMethod
        {
            MANUAL,
            AUTO
        }

        /// <summary>
        /// Recomputed from SystemMenuOptions on every read and never stored. For example,
        /// "Bookmarks" or "bookmarks" upper-cases to "BOOKMARKS" and gives Bookmarks, while "Most
        /// Visited", any other text or an empty string gives MostVisited. SystemMenuOptions must be
        /// non-null, since ToUpper is called on it before any comparison.
        /// </summary>
        public SystemMenuOption MySystemMenuOption
        {
            get
            {
                if (this.SystemMenuOptions.ToUpper().Equals("MOST VISITED"))
                {
                    return SystemMenuOption.MostVisited;
                }
                else if (this.SystemMenuOptions.ToUpper().Equals("BOOKMARKS"))
                {
                    return SystemMenuOption.Bookmarks;
                }
                else
                    return SystemMenuOption.MostVisited;
            }
        }

        /// <summary>
        /// Recomputed from CustomerDefaultPrice on each read. The match is exact after
        /// upper-casing, spaces included: "last selling" becomes "LAST SELLING" and yields
        /// LastSelling. "LastSelling" with no space, or "LAST SELLING " with a trailing space,
        /// matches nothing and falls back to PriceCode. A null CustomerDefaultPrice throws
        /// NullReferenceException from ToUpper.
        /// </summary>
        public CustomerDefaultPriceOption CustomerDefaultPriceSelector
        {
            get
            {
                if (this.CustomerDefaultPrice.ToUpper().Equals("PRICE CODE"))
                {
                    return CustomerDefaultPriceOption.PriceCode;
                }
                else if (this.CustomerDefaultPrice.ToUpper().Equals("LAST SELLING"))
                {
                    return CustomerDefaultPriceOption.LastSelling;
                }
                else if (this.CustomerDefaultPrice.ToUpper().Equals("LAST SELLING PQD"))
                {
                    // Equals compares whole strings, so "LAST SELLING PQD" never matches the
                    // earlier "LAST SELLING" test, and the order of these checks does not change
                    // the result.
                    return CustomerDefaultPriceOption.LastSellingPQD;
                }
                else
                    return CustomerDefaultPriceOption.PriceCode;
            }
        }

        public string AcStockBrandID { get; set; }
        public string AcStockColorID { get; set; }
        public string AcStockGroupID { get; set; }
        public string AcStockCategoryID { get; set; }
        public string AcStockSizeID { get; set; }
        public string AcStockUDGroup1ID { get; set; }
        public string AcStockUDGroup2ID { get; set; }
        public string AcStockUDGroup3ID { get; set; }
        public string AcStockUOMID { get; set; }
        public string AcLocationID { get; set; }
        public double GovernmentTax { get; set; }
        public double ServiceTax { get; set; }
        public string SmartSQLPostingAction { get; set; }
        public string SmartSQLPostingMethod { get; set; }
        /// <summary>
        /// Read by IsGSTEffective; only "N" short-circuits to false, and any other value, null
        /// included, passes on to the date and registration checks.
        /// </summary>
        public string IsEnableGst { get; set; }
        /// <summary>
        /// Inclusive lower bound of the GST window; the matching upper bound is GSTEffectiveToDate.
        /// </summary>
        public DateTime GstEffectiveDate { get; set; }
        public string SmartSQLMemberSynchronizationIncludeNonMember { get; set; }
        public string AcCostingMethodID { get; set; }
        public string AcStockMatrixFormatID { get; set; }
        public string IsStockDescription1IncludeBrand { get; set; }
        public string IsStockDescription1IncludeGroup { get; set; }
        public string IsStockDescription1IncludeCategory { get; set; }
        public string IsStockDescription1IncludeColor { get; set; }
        public string IsStockDescription1IncludeSize { get; set; }
        public string IsStockDescription1IncludeUDGroup1 { get; set; }
        public string IsStockDescription1IncludeUDGroup2 { get; set; }
        public string IsStockDescription1IncludeUDGroup3 { get; set; }
        public string IsStockAutoGenerateBarcode { get; set; }
        public string AccountNoTradeDebtorControl { get; set; }
        public string AccountNoSales { get; set; }
        public string AccountNoSalesReturn { get; set; }
        public string AccountNoSalesTax { get; set; }
        public string AccountNoSalesDiscount { get; set; }
        public string AccountNoServiceCharge { get; set; }
        public string AccountNoBankCharge { get; set; }
        public string AccountNoTradeCreditorControl { get; set; }
        public string AccountNoPurchase { get; set; }
        public string AccountNoPurchaseReturn { get; set; }
        public string AccountNoPurchaseTax { get; set; }
        public string AccountNoPurchaseDiscount { get; set; }
        public string AccountNoRoundCent { get; set; }
        public string AccountNoGainOnExchange { get; set; }
        public string AccountNoLossOnExchange { get; set; }
        public string AccountNoOtherBalance { get; set; }
        public string AccountNoSalesCashCollect { get; set; }
        public string AccountNoServiceChargeGST { get; set; }
        public string AccountNoGSTDeposit { get; set; }
        public string AccountNoGSTInputControl { get; set; }
        public string AccountNoGSTOutputControl { get; set; }
        public string AccountNoGSTInputBadDebtControl { get; set; }
        public string AccountNoGSTOutputBadDebtControl { get; set; }
        public string AccountNoGSTReceivable { get; set; }
        public string AccountNoGSTPayable { get; set; }
        public string AcAccountDepartmentID { get; set; }
        public string AcAccountJobID { get; set; }
        public string IsGSTInclusive { get; set; }
        public int GstFillingFrequency { get; set; }
        public string AcTaxIDSupplyStandardRate { get; set; }
        public string AcTaxIDSupplyZeroRate { get; set; }
        public string AcTaxIDPurchaseStandardRate { get; set; }
        public string AcTaxIDPurchaseZeroRate { get; set; }
        public string AccountNoTradeDebtorBadDebtControl { get; set; }
        public string AccountNoTradeCreditorBadDebtControl { get; set; }
        public string AccountNoBadDebt { get; set; }
        public string AcStockGLPostingID { get; set; }
        public string AcLocationIDTransit { get; set; }
        public string AccountNoPurchaseRoundCent { get; set; }
        public string AccountNoGiftRuleGST { get; set; }
        public string AccountNoDeferredGSTInput { get; set; }
        public string IsForceAcknowledgeCashSales { get; set; }

        /// <summary>
        /// Per-document-type cent-rounding choices stay as raw text and nothing in this class
        /// converts them on read; GetSystemRoundingOptions is static and takes text, so a caller
        /// can pass any of them to get the enum.
        /// </summary>
        public string CentRoundOptionCusQuotation { get; set; }
        public string CentRoundOptionCusSalesOrder { get; set; }
        public string CentRoundOptionCusDeliveryOrder { get; set; }
        public string CentRoundOptionCusDeliveryReturn { get; set; }
        public string CentRoundOptionCusCashSales { get; set; }
        public string CentRoundOptionCusInvoice { get; set; }
        public string CentRoundOptionCusCreditNote { get; set; }
        public string CentRoundOptionCusDebitNote { get; set; }
        public string StockCostIsDeferredCalculate { get; set; }
        public string StockCostDeferredCalculateMethod { get; set; }
        public string EnablePrefetchRecord { get; set; }
        public int PrefetchRecordCount { get; set; }
        public string GSTCountryID { get; set; }
        public int GSTBadDebtReliefClaimableMonths { get; set; }
        public string GSTEnabledDeliveryOrderRules { get; set; }
        public string AccountNoGSTExpenses { get; set; }
        public string AcTaxIDBankCharge { get; set; }
        public string ShowBusinessStartupWizardOnStartup { get; set; }
        public string EnableStockControlByPurchaseGroup { get; set; }
        public string EnableStockControlBySKU { get; set; }
        public string AcTaxIDRealizedGainLoss { get; set; }
        public string AccountNoGSTNoClaimedExpenses { get; set; }
        public string EnableLocationControl { get; set; }
        public string IsShowNumberingForStartMenu { get; set; }
        /// <summary>
        /// Source text for MySystemMenuOption, recognised as "Most Visited" or "Bookmarks" in any
        /// letter case.
        /// </summary>
        public string SystemMenuOptions { get; set; }
        /// <summary>
        /// Source text for CustomerDefaultPriceSelector.
        /// </summary>
        public string CustomerDefaultPrice { get; set; }
        public string IsEnabledBatchPostingPOSCashSales { get; set; }
        public string CostValue { get; set; }
        public string CostCode { get; set; }
        public string EnableAuditTrail { get; set; }
        public string StockPriceMarkupOption { get; set; }
        public string AcStockUOMIDDimension { get; set; }
        public string AcStockUOMIDWeight { get; set; }
        public string AcStockUOMIDWeighingType { get; set; }
        public string IsStockDescription1IncludeStockArticleNo { get; set; }
        public string AutoCheckNewVersionOption { get; set; }
        public string IsNotifyForNewVersion { get; set; }
        public string IsNotifyForNewBuild { get; set; }
        public string IsNotifyForNewHotfix { get; set; }
        public string NewVersionNotifyOption { get; set; }
        public string IsAllowedPerformUpgrade { get; set; }
        public string IsAllowedPerformUpdate { get; set; }
        public string IsAllowedPerformHotfix { get; set; }
        /// <summary>
        /// Read by IsSVTEffective together with SVTEffectiveFromDate, SVTEffectiveToDate and
        /// TaxSVTRegistrationNo.
        /// </summary>
        public string IsEnableSVT { get; set; }
        public DateTime SVTEffectiveFromDate { get; set; }
        public DateTime SVTEffectiveToDate { get; set; }
        public int SVTFillingFrequency { get; set; }
        public string AcTaxIDServiceChargeSVT { get; set; }
        /// <summary>
        /// Read by IsSLTEffective together with SLTEffectiveFromDate, SLTEffectiveToDate and
        /// TaxSLTRegistrationNo.
        /// </summary>
        public string IsEnableSLT { get; set; }
        public DateTime SLTEffectiveFromDate { get; set; }
        public DateTime SLTEffectiveToDate { get; set; }
        public int SLTFillingFrequency { get; set; }
        /// <summary>
        /// Inclusive upper bound for IsGSTEffective. DateTime comparison includes the time of day,
        /// so a value at midnight excludes a document timestamped later that same day. An unset
        /// value (DateTime.MinValue) puts every document date outside the window.
        /// </summary>
        public DateTime GSTEffectiveToDate { get; set; }
        public string AcTaxIDSupplySST { get; set; }
        public string AccountNoSVTOutputControl { get; set; }
        public string AccountNoSLTOutputControl { get; set; }
        public string AccountNoServiceChargeSVT { get; set; }
        public string AccountNoSVTPayable { get; set; }
        public string AccountNoSVTReceivable { get; set; }
        public string AccountNoSLTPayable { get; set; }
        public string AccountNoSLTReceivable { get; set; }
        public string IsPriceSSTExclusive { get; set; }
        public string AcTaxIDPurchaseSST { get; set; }
        public string AccountNoSVTOutputControlPending { get; set; }
        public string AccountDescSVTOutputControlPending { get; set; }
        public string IsNotAllowedChangeQtyDetailInStockTransfer { get; set; }
        public string StockCostAverageNonCostInputMethod { get; set; }
        public string StockCostAverageCostTypeFirstEntryOfTheDay { get; set; }
        public string IsEnableImportLock { get; set; }
        public string IsEnableDocumentSearchHistory { get; set; }
        public string IsEnablePrintControlPurchaseOrder { get; set; }
        public DateTime IBankEffectiveDate { get; set; }
        public string Shoppe2GoVendor { get; set; }
        public string EnableReportCustomQuery { get; set; }
        public string EnableSearchLimitControl { get; set; }
        public int SearchLimitControlCount { get; set; }
        public string IsEnforcePasswordComplexityForPOSUser { get; set; }
        public string IsEnableQuantityAlertLevelOnSellForPOS { get; set; }
        public string QuantityAlertLevelOnSellMethodForPOS { get; set; }
        public string EnableReportEmailSchedule { get; set; }
        public string EnableReportBatchFileExport { get; set; }
        public string EnableStockExtraField { get; set; }
        public string EnablePurchaseRequestPostingInStockTransit { get; set; }
        public string EnablePurchaseRequestPostingInStockTransfer { get; set; }
        public string IsStockAutoGenerateStockID { get; set; }
        public string AutoGenerateStockIDPattern { get; set; }
        public string IsEnableCloseCounterMessageOnPOSLogout { get; set; }
        public string PriceCode { get; set; }
        public string IsEnablePOSNewMemberInputMemberNumber { get; set; }
        public string CustomerPopUpSearchIncludeMember { get; set; }
        public string IsDisAllowedSaveEmptyStockDoc { get; set; }
        public string IsEnableCreditLimitAndTermForSalesOrder { get; set; }
        public string IsEnableItemAccumulationForPOS { get; set; }
        public string WhatsappMethod { get; set; }
        public string IsEnablePosEReceipt { get; set; }
        public string EnableCustomerLocationControl { get; set; }
        public string IsEnableRFIDModuleForPOS { get; set; }
        public string RFIDModuleType { get; set; }
        public string IsEnableWhatsappReportSchedule { get; set; }
        public string IsEnablePOSSalesmanCustomerStockBind { get; set; }
        /// <summary>
        /// Read by IsEInvoiceMYSEffective with the two dates that follow; unlike the tax checks, no
        /// registration number is required.
        /// </summary>
        public string IsEnableEInvoiceMYS { get; set; }
        public DateTime EInvoiceMYSEffectiveFromDate { get; set; }
        public DateTime EInvoiceMYSEffectiveToDate { get; set; }
        public int EInvoiceMYSProcessFrequency { get; set; }
        public int EInvoiceMYSConsolidateByDaysAfterMonth { get; set; }
        public string CentRoundOptionCusRefundNote { get; set; }
        public string EnableSearchLimitControlCustomer { get; set; }
        public string EnableSearchLimitControlStock { get; set; }
        public string EnableSearchLimitControlSupplier { get; set; }
        public int SearchLimitControlCountCustomer { get; set; }
        public int SearchLimitControlCountStock { get; set; }
        public int SearchLimitControlCountSupplier { get; set; }
        public string CostAdvanceCalculationMethod { get; set; }
        public string AcStockUOMIDVolume { get; set; }
        public string AcStockIDMRRental { get; set; }
        public string AcStockUOMIDMRRental { get; set; }
        public string AcStockIDMRMinimumCharge { get; set; }
        public string AcStockUOMIDMRMinimumCharge { get; set; }
        public string QuantityAlertLevelOnSellBalanceTypeForPOS { get; set; }
        public string IsEnableQuantityAlertLevelOnSellOfflineAllowSalesForPOS { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateDate { get; set; }
        public string EditBy { get; set; }
        public DateTime EditDate { get; set; }
        /// <summary>
        /// Must hold text for IsGSTEffective to return true; TaxSVTRegistrationNo and
        /// TaxSLTRegistrationNo play the same role in their checks.
        /// </summary>
        public string TaxGSTRegistrationNo { get; set; }
        public string RegistrationNo { get; set; }
        public string TaxSVTRegistrationNo { get; set; }
        public string TaxSLTRegistrationNo { get; set; }
        /// <summary>
        /// Home currency compared by IsHomeCurrency; it must be non-null whenever that method is
        /// called.
        /// </summary>
        public string AcCurrencyID { get; set; }

        /// <summary>
        /// AcCompany declares members with these same names apart from AcEInvoiceAddressStateDesc,
        /// which exists only here.
        /// </summary>
        public string EInvoiceRegName { get; set; }
        public string EInvoiceRegTIN { get; set; }
        public string EInvoiceRegNumber { get; set; }
        public string EInvoiceIsMalaysian { get; set; }
        public string EInvoiceRegType { get; set; }
        public string EInvoiceRegNumber_NRIC { get; set; }
        public string EInvoiceRegNumber_PASSPORT { get; set; }
        public string EInvoiceRegNumber_BRN { get; set; }
        public string EInvoiceRegNumber_ARMY { get; set; }
        public string EInvoiceRegSSTNumber { get; set; }
        public string EInvoiceRegTourismTaxRegNumber { get; set; }
        public string EInvoiceRegEmail { get; set; }
        public string AcEInvoiceSupplierMSICID { get; set; }
        public string EInvoiceRegBusinessActivityDescription { get; set; }
        public string EInvoiceRegContactNumber { get; set; }
        public string EInvoiceAddressLine0 { get; set; }
        public string EInvoiceAddressLine1 { get; set; }
        public string EInvoiceAddressLine2 { get; set; }
        public string EInvoiceAddressPostalZone { get; set; }
        public string EInvoiceAddressCityName { get; set; }
        public string AcEInvoiceAddressStateID { get; set; }
        public string AcEInvoiceAddressCountryID { get; set; }
        public string AcEInvoiceAddressStateDesc { get; set; }

        /// <summary>
        /// Static, so it needs no settings instance. The text is upper-cased and compared whole:
        /// "enabled_n" gives Enabled_N and "Enforced" gives Enforced. "Enabled N" (a space instead
        /// of the underscore), "Yes" or an empty string gives Disabled, and a null argument throws
        /// from ToUpper.
        /// </summary>
        public static SystemCentRoundingOptions GetSystemRoundingOptions(string paramCentRoundOption)
        {
            // Overwritten on every branch below; the final else is what keeps unrecognised text at
            // Disabled.
            SystemCentRoundingOptions roundingOptions = SystemCentRoundingOptions.Disabled;

            paramCentRoundOption = paramCentRoundOption.ToUpper();

            if (paramCentRoundOption == "DISABLED")
            {
                roundingOptions = SystemCentRoundingOptions.Disabled;
            }
            else if (paramCentRoundOption == "ENABLED")
            {
                roundingOptions = SystemCentRoundingOptions.Enabled;
            }
            else if (paramCentRoundOption == "ENABLED_N")
            {
                roundingOptions = SystemCentRoundingOptions.Enabled_N;
            }
            else if (paramCentRoundOption == "ENFORCED")
            {
                roundingOptions = SystemCentRoundingOptions.Enforced;
            }
            else
            {
                roundingOptions = SystemCentRoundingOptions.Disabled;
            }

            return roundingOptions;
        }

        /// <summary>
        /// Only text that upper-cases to "AUTO" gives AUTO; "manual", any other text or an empty
        /// string gives MANUAL, and null throws from ToUpper.
        /// </summary>
        private SystemDeferredStockCostCalculateMethod GetSystemDeferredStockCostCalculateMethod(string paramDeferredStockCostCalculateMethod)
        {
            SystemDeferredStockCostCalculateMethod method = SystemDeferredStockCostCalculateMethod.MANUAL;

            paramDeferredStockCostCalculateMethod = paramDeferredStockCostCalculateMethod.ToUpper();

            if (paramDeferredStockCostCalculateMethod == "AUTO")
            {
                method = SystemDeferredStockCostCalculateMethod.AUTO;
            }
            else if (paramDeferredStockCostCalculateMethod == "MANUAL")
            {
                method = SystemDeferredStockCostCalculateMethod.MANUAL;
            }
            else
            {
                method = SystemDeferredStockCostCalculateMethod.MANUAL;
            }

            return method;
        }

        /// <summary>
        /// Returns true only when IsEnableGst is not exactly "N", GstEffectiveDate &lt;=
        /// paramDocumentDate &lt;= GSTEffectiveToDate with both ends inclusive, and
        /// TaxGSTRegistrationNo has text. Example: for a window that opens on day 1 and closes at
        /// 00:00 on day 30, with a registration number set, a document at 00:00 on day 30 is
        /// effective. With an empty registration number the same document gives false whatever the
        /// dates.
        /// </summary>
        public bool IsGSTEffective(DateTime paramDocumentDate)
        {
            bool isEffects = false;

            if (this.IsEnableGst == "N")
            {
                isEffects = false;
            }
            else if ((this.GstEffectiveDate <= paramDocumentDate) && (this.GSTEffectiveToDate >= paramDocumentDate) && (!string.IsNullOrEmpty(this.TaxGSTRegistrationNo)))
            {
                isEffects = true;
            }
            else
            {
                isEffects = false;
            }

            return isEffects;
        }

        /// <summary>
        /// Same rule as IsGSTEffective, applied to service tax: IsEnableSVT is not "N",
        /// SVTEffectiveFromDate &lt;= date &lt;= SVTEffectiveToDate, and TaxSVTRegistrationNo is
        /// non-empty.
        /// </summary>
        public bool IsSVTEffective(DateTime paramDocumentDate)
        {
            bool isEffects = false;

            if (this.IsEnableSVT == "N")
            {
                isEffects = false;
            }
            else if ((this.SVTEffectiveFromDate <= paramDocumentDate) && (this.SVTEffectiveToDate >= paramDocumentDate) && (!string.IsNullOrEmpty(this.TaxSVTRegistrationNo)))
            {
                isEffects = true;
            }
            else
            {
                isEffects = false;
            }

            return isEffects;
        }

        /// <summary>
        /// Same rule as IsGSTEffective, applied to SLT: IsEnableSLT is not "N",
        /// SLTEffectiveFromDate &lt;= date &lt;= SLTEffectiveToDate, and TaxSLTRegistrationNo is
        /// non-empty.
        /// </summary>
        public bool IsSLTEffective(DateTime paramDocumentDate)
        {
            bool isEffects = false;

            if (this.IsEnableSLT == "N")
            {
                isEffects = false;
            }
            else if ((this.SLTEffectiveFromDate <= paramDocumentDate) && (this.SLTEffectiveToDate >= paramDocumentDate) && (!string.IsNullOrEmpty(this.TaxSLTRegistrationNo)))
            {
                isEffects = true;
            }
            else
            {
                isEffects = false;
            }

            return isEffects;
        }

        /// <summary>
        /// Same shape as the tax checks but with no registration-number condition:
        /// IsEnableEInvoiceMYS other than "N" and a document date inside
        /// EInvoiceMYSEffectiveFromDate..EInvoiceMYSEffectiveToDate, inclusive, are enough.
        /// </summary>
        public bool IsEInvoiceMYSEffective(DateTime paramDocumentDate)
        {
            bool isEffects = false;

            if (this.IsEnableEInvoiceMYS == "N")
            {
                isEffects = false;
            }
            else if ((this.EInvoiceMYSEffectiveFromDate <= paramDocumentDate) && (this.EInvoiceMYSEffectiveToDate >= paramDocumentDate))
            {
                isEffects = true;
            }
            else
            {
                isEffects = false;
            }

            return isEffects;
        }

        /// <summary>
        /// Compares upper-cased forms, so "usd" against a stored "USD" returns true; both the
        /// argument and AcCurrencyID must be non-null, since ToUpper is called on each.
        /// </summary>
        public bool IsHomeCurrency(string paramAcCurrencyID)
        {
            bool isHomeCurrency = false;

            if (paramAcCurrencyID.ToUpper() == this.AcCurrencyID.ToUpper())
            {
                isHomeCurrency = true;
            }
            else
            {
                isHomeCurrency = false;
            }

            return isHomeCurrency;
        }

        public string CurrencyRate { get; set; }
        public int Stamp { get; set; }

        /// <summary>
        /// Upper-cases the text and switches on it: "api" gives API and "Browser" gives Browser.
        /// Anything else, an empty string included, gives None, and a null argument throws from
        /// ToUpper.
        /// </summary>
        private WhatsAppMethodOption GetSystemWhatsappMethodOptions(string paramWhatsAppMethodOption)
        {
            WhatsAppMethodOption method = WhatsAppMethodOption.None;

            paramWhatsAppMethodOption = paramWhatsAppMethodOption.ToUpper();

            switch (paramWhatsAppMethodOption)
            {
                case "API":
                    method = WhatsAppMethodOption.API;
                    break;
                case "BROWSER":
                    method = WhatsAppMethodOption.Browser;
                    break;
                default:
                    method = WhatsAppMethodOption.None;
                    break;
            }

            return method;
        }
    }
}
