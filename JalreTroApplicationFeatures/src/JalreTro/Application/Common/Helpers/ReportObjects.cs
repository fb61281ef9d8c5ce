
/*
 * Provides a fixed catalogue of report object identifiers as string constants on one class, with
 * no methods, no changing state and no run-time logic, so nothing here depends on call order.
 * Callers read a member such as ReportObjects.AcCustomer and compare, store or switch on its text.
 * Each value ends with the identifier that holds it, and identifiers in one class must be unique,
 * so no two values are equal even where the five-digit number repeats. Substring, Contains,
 * StartsWith and EndsWith tests on these values can match more than one entry, which the member
 * comments below trace with examples.
 */
namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// Report object identifiers, kept as compile-time constants. Each value is "ims", a five-digit
    /// number, then the constant's own name. For example, AcStockCategory is "ims70010" followed by
    /// "AcStockCategory". The numbers mostly climb in steps of 10 in declaration order, but a few
    /// repeat and some are skipped. The whole string, not the number, is what tells two entries
    /// apart. Because these are const, the C# compiler copies each value into every assembly that
    /// uses it. After changing a value, rebuild those assemblies, or they keep the old text. Being
    /// const also lets these serve as switch case labels and attribute arguments.
    /// </summary>
    public class ReportObjects
    {
        /// <summary>
        /// Comparing these with == or string.Equals without options is ordinal and case-sensitive.
        /// A lower-case or upper-case copy of a value does not match.
        /// </summary>
        public const string AcStockCategory = "ims70010AcStockCategory";
        /// <summary>
        /// Worked example of the layout: characters 0 to 2 are "ims", 3 to 7 are "70020", and
        /// AcStockBrand.Substring(8) returns "AcStockBrand", the same text nameof(AcStockBrand)
        /// yields; int.Parse(AcStockBrand.Substring(3, 5)) gives 70020, ten above AcStockCategory.
        /// </summary>
        public const string AcStockBrand = "ims70020AcStockBrand";
        public const string AcStockUom = "ims70030AcStockUom";
        /// <summary>
        /// Value lengths follow the name: "ims70040AcUser" is 14 characters, AcCSM's value is 13,
        /// and StockClosingValueMonthlyLocationSummary's is 47, so code that slices or sizes
        /// storage for these can rely on a fixed width only for the first eight characters.
        /// </summary>
        public const string AcUser = "ims70040AcUser";
        public const string AcMemberEthnic = "ims70050AcMemberEthnic";
        public const string AcMemberIncome = "ims70060AcMemberIncome";
        public const string AcMemberInterest = "ims70070AcMemberInterest";
        public const string AcMemberOccupation = "ims70080AcMemberOccupation";
        /// <summary>
        /// A Contains("AcDiscount") test matches this value and also AcDiscountReason,
        /// AcDiscountTemplateM and AcDiscountTemplateAs, while StartsWith on this full value
        /// matches none of them, because their numbers differ at character 5.
        /// </summary>
        public const string AcDiscount = "ims70090AcDiscount";
        public const string AcCashCountType = "ims70100AcCashCountType";
        public const string AcIMSNews = "ims70110AcIMSNews";
        public const string AcTNPNews = "ims70120AcTNPNews";
        public const string AcPayment = "ims70130AcPayment";
        public const string AcStockGroup = "ims70140AcStockGroup";
        public const string AcStockColor = "ims70150AcStockColor";
        public const string AcStockSize = "ims70160AcStockSize";
        /// <summary>
        /// The three UDGroup entries differ only in their last digit and number, 70170, 70180 and
        /// 70190, so a switch that handles one of them does not cover the other two.
        /// </summary>
        public const string AcStockUDGroup1 = "ims70170AcStockUDGroup1";
        public const string AcStockUDGroup2 = "ims70180AcStockUDGroup2";
        public const string AcStockUDGroup3 = "ims70190AcStockUDGroup3";
        public const string AcDiscountReason = "ims70200AcDiscountReason";
        public const string AcUserGroup = "ims70210AcUserGroup";
        /// <summary>
        /// The trailing capital belongs to both the identifier and the value, as with many later
        /// names ending in M or As, and it is part of the compared text.
        /// </summary>
        public const string AcModuleH = "ims70220AcModuleH";
        /// <summary>
        /// AcObjectModule at 70670 extends this name: "ims70670AcObjectModule".Contains("AcObject")
        /// is true, but StartsWith(AcObject) is false because "70230" and "70670" differ, and
        /// EndsWith("AcObject") is false as well.
        /// </summary>
        public const string AcObject = "ims70230AcObject";
        public const string AcCompany = "ims70240AcCompany";
        public const string AcCurrency = "ims70250AcCurrency";
        public const string AcLocationGroup = "ims70260AcLocationGroup";
        /// <summary>
        /// Declaration order, not name order, sets the numbers: AcLocationGroup takes 70260 before
        /// AcLocation at 70270, so an ordinal sort of the values groups by number and puts
        /// AcLocationGroup first.
        /// </summary>
        public const string AcLocation = "ims70270AcLocation";
        public const string AcShelf = "ims70280AcShelf";
        public const string AcTerm = "ims70290AcTerm";
        public const string AcCusGroup = "ims70300AcCusGroup";
        public const string AcCusUDGroup = "ims70310AcCusUDGroup";
        public const string AcSupGroup = "ims70320AcSupGroup";
        public const string AcSupUDGroup = "ims70330AcSupUDGroup";
        public const string AcArea = "ims70340AcArea";
        public const string AcPropertyGroup = "ims70350AcPropertyGroup";
        /// <summary>
        /// Every step from AcStockCategory at 70010 down to here is exactly 10, thirty-six
        /// constants with none skipped; the first gap follows this entry.
        /// </summary>
        public const string AcPropertyClass = "ims70360AcPropertyClass";
        /// <summary>
        /// No constant uses 70370; numbering resumes here at 70380. A new entry can take an unused
        /// number, but its full value has to differ from every other one, since two equal constants
        /// cannot both be case labels in one switch.
        /// </summary>
        public const string AcPropertyValue = "ims70380AcPropertyValue";
        /// <summary>
        /// AcDirectConnection, AcDirectConReport and AcDirectConReportParam all contain
        /// "AcDirectCon", and AcDirectConReport is itself contained in AcDirectConReportParam's
        /// value, so Contains tests on name parts cannot tell these apart.
        /// </summary>
        public const string AcDirectConnection = "ims70390AcDirectConnection";
        public const string AcDirectConReport = "ims70400AcDirectConReport";
        public const string AcDirectConReportParam = "ims70410AcDirectConReportParam";
        /// <summary>
        /// 70420 is likewise not used by any constant here.
        /// </summary>
        public const string AcClientSocket = "ims70430AcClientSocket";
        /// <summary>
        /// AcPersonalLocationAs at 70750 contains "AcPersonal", so a Contains check on this name
        /// also matches that later entry.
        /// </summary>
        public const string AcPersonal = "ims70440AcPersonal";
        /// <summary>
        /// "AcPOSMenu" occurs inside AcPOSMenuCategory, AcPOSMenuItem and AcPOSMenuCompany, which
        /// are numbered 70460, 70470 and 70500, so only a whole-value comparison picks out this one
        /// entry.
        /// </summary>
        public const string AcPOSMenu = "ims70450AcPOSMenu";
        public const string AcPOSMenuCategory = "ims70460AcPOSMenuCategory";
        public const string AcPOSMenuItem = "ims70470AcPOSMenuItem";
        public const string AcUserBarred = "ims70480AcUserBarred";
        public const string AcUserCompanyAs = "ims70490AcUserCompanyAs";
        public const string AcPOSMenuCompany = "ims70500AcPOSMenuCompany";
        /// <summary>
        /// AcPOSModifierGroupCompany, one step later at 70520, contains this entry's name in full.
        /// </summary>
        public const string AcPOSModifierGroup = "ims70510AcPOSModifierGroup";
        public const string AcPOSModifierGroupCompany = "ims70520AcPOSModifierGroupCompany";
        public const string AcPOSModifierItemFlow = "ims70530AcPOSModifierItemFlow";
        /// <summary>
        /// AcPromotionPlanAdhStock and AcPromotionPlanSchStock contain "AcPromotionPlan", but
        /// AcPromotionMixMatchPlan and the other plan names do not, since other words sit between
        /// "AcPromotion" and "Plan" there.
        /// </summary>
        public const string AcPromotionPlan = "ims70540AcPromotionPlan";
        /// <summary>
        /// From here on, names with and without the Ac prefix are mixed. The prefix is part of the
        /// value, so adding or dropping it changes the identifier.
        /// </summary>
        public const string POSSalesSummary = "ims70550POSSalesSummary";
        public const string StaffMealConsumption = "ims70560StaffMealConsumption";
        public const string StaffTimeAttendance = "ims70570StaffTimeAttendance";
        public const string POSPaymentCollection = "ims70580POSPaymentCollection";
        public const string POSDiscountType = "ims70590POSDiscountType";
        public const string POSSalesPaymentByHour = "ims70600POSSalesPaymentByHour";
        public const string POSSalesOrderedByHour = "ims70610POSSalesOrderedByHour";
        public const string POSVoidItem = "ims70620POSVoidItem";
        public const string POSStockTopSales = "ims70630POSStockTopSales";
        /// <summary>
        /// SubCompanyPOSStockSalesSummary at 72350 contains this name, just as
        /// SubCompanyPOSSalesSummary contains POSSalesSummary, so an EndsWith test on the name part
        /// alone matches both.
        /// </summary>
        public const string POSStockSalesSummary = "ims70640POSStockSalesSummary";
        public const string POSStockSalesDetail = "ims70650POSStockSalesDetail";
        public const string POSStockSalesMonthly = "ims70660POSStockSalesMonthly";
        public const string AcObjectModule = "ims70670AcObjectModule";
        public const string AcPromotionPlanAdhStock = "ims70680AcPromotionPlanAdhStock";
        public const string AcPromotionPlanSchStock = "ims70690AcPromotionPlanSchStock";
        public const string AcUserAlert = "ims70700AcUserAlert";
        /// <summary>
        /// AcStockLocationAlertM at 72980 contains "AcStockLocation", though the two are far apart
        /// in number and declaration order.
        /// </summary>
        public const string AcStockCompany = "ims70710AcStockCompany";
        public const string AcStockLocation = "ims70720AcStockLocation";
        public const string AcStockPOSImage = "ims70730AcStockPOSImage";
        public const string AcGHLCardType = "ims70740AcGHLCardType";
        public const string AcPersonalLocationAs = "ims70750AcPersonalLocationAs";
        /// <summary>
        /// From here each promotion plan is followed by entries that extend its name, 10 apart:
        /// MixMatch takes 70760 then 70770, RangeDisc 70830 then 70840. The pairing exists only in
        /// the names and numbers; nothing in this class links them.
        /// </summary>
        public const string AcPromotionMixMatchPlan = "ims70760AcPromotionMixMatchPlan";
        public const string AcPromotionMixMatchPlanSchStock = "ims70770AcPromotionMixMatchPlanSchStock";
        public const string AcPromotionCashRebatePlan = "ims70780AcPromotionCashRebatePlan";
        /// <summary>
        /// This extension ends in SchPromoRange rather than SchStock, so EndsWith("SchStock") finds
        /// the MixMatch, MemberGroup, RangeDisc, BuyAndFree, AddOn and Pwp extensions and
        /// AcPromotionPlanSchStock but not this one.
        /// </summary>
        public const string AcPromotionCashRebatePlanSchPromoRange = "ims70790AcPromotionCashRebatePlanSchPromoRange";
        public const string AcPromotionMemberGroupPlan = "ims70800AcPromotionMemberGroupPlan";
        public const string AcPromotionMemberGroupPlanSchStock = "ims70810AcPromotionMemberGroupPlanSchStock";
        /// <summary>
        /// MemberGroup is the only plan after 70750 with both a SchStock and an AdhStock extension,
        /// at 70810 and 70820.
        /// </summary>
        public const string AcPromotionMemberGroupPlanAdhStock = "ims70820AcPromotionMemberGroupPlanAdhStock";
        public const string AcPromotionRangeDiscPlan = "ims70830AcPromotionRangeDiscPlan";
        public const string AcPromotionRangeDiscPlanSchStock = "ims70840AcPromotionRangeDiscPlanSchStock";
        public const string AcPromotionBuyAndFreePlan = "ims70850AcPromotionBuyAndFreePlan";
        public const string AcPromotionBuyAndFreePlanSchStock = "ims70860AcPromotionBuyAndFreePlanSchStock";
        public const string AcPromotionAddOnPlan = "ims70870AcPromotionAddOnPlan";
        public const string AcPromotionAddOnPlanSchStock = "ims70880AcPromotionAddOnPlanSchStock";
        public const string AcPromotionPwpPlan = "ims70890AcPromotionPwpPlan";
        public const string AcPromotionPwpPlanSchStock = "ims70900AcPromotionPwpPlanSchStock";
        public const string AcCustomer = "ims70910AcCustomer";
        public const string AcSalesmanGroup = "ims70920AcSalesmanGroup";
        public const string AcSalesman = "ims70930AcSalesman";
        public const string AcVoucherM = "ims70940AcVoucherM";
        public const string AcCashCountH = "ims70950AcCashCountH";
        public const string AcCashInOut = "ims70960AcCashInOut";
        public const string AcPromotionSetting = "ims70970AcPromotionSetting";
        /// <summary>
        /// Payment, Discount and CashCountType each get a TemplateM and TemplateAs pair, with the
        /// As entry 10 above its M entry: 70980 and 70990, 71000 and 71010, 71020 and 71030.
        /// </summary>
        public const string AcPaymentTemplateM = "ims70980AcPaymentTemplateM";
        public const string AcPaymentTemplateAs = "ims70990AcPaymentTemplateAs";
        public const string AcDiscountTemplateM = "ims71000AcDiscountTemplateM";
        public const string AcDiscountTemplateAs = "ims71010AcDiscountTemplateAs";
        public const string AcCashCountTypeTemplateM = "ims71020AcCashCountTypeTemplateM";
        public const string AcCashCountTypeTemplateAs = "ims71030AcCashCountTypeTemplateAs";
        public const string AcCashSales = "ims71040AcCashSales";
        /// <summary>
        /// The only name without the Ac prefix between 71000 and 71080; its neighbours on both
        /// sides carry the prefix.
        /// </summary>
        public const string POSDailySummary = "ims71050POSDailySummary";
        public const string AcMemberPointAdjustmentM = "ims71060AcMemberPointAdjustmentM";
        public const string AcMemberRedemptionStock = "ims71070AcMemberRedemptionStock";
        public const string AcMemberPointRedemptionM = "ims71080AcMemberPointRedemptionM";
        /// <summary>
        /// SubCompanyLocationSalesSummary at 72330 contains "LocationSalesSummary", so this value
        /// and that one both end with that text.
        /// </summary>
        public const string CompanySalesSummary = "ims71090CompanySalesSummary";
        public const string LocationSalesSummary = "ims71100LocationSalesSummary";
        public const string TerminalSalesSummary = "ims71110TerminalSalesSummary";
        public const string AcDeposit = "ims71120AcDeposit";
        public const string AcCSMINCardPoint = "ims71130AcCSMINCardPoint";
        /// <summary>
        /// An ordinal sort of the values places "ims71140AcStockOpeningM" before
        /// "ims71140POSSalesmanStockSalesSummary", because the first eight characters tie and 'A'
        /// (65) comes before 'P' (80).
        /// </summary>
        public const string AcStockOpeningM = "ims71140AcStockOpeningM";
        /// <summary>
        /// Shares 71140 with AcStockOpeningM above, so only the name part separates the two values.
        /// Anything keyed on the first eight characters, "ims71140", would see a single entry.
        /// </summary>
        public const string POSSalesmanStockSalesSummary = "ims71140POSSalesmanStockSalesSummary";
        public const string AcCSMMifareTrx = "ims71150AcCSMMifareTrx";
        /// <summary>
        /// Shares 71150 with AcCSMMifareTrx above; again only the name part keeps the values
        /// distinct.
        /// </summary>
        public const string AcStockTakeM = "ims71150AcStockTakeM";
        public const string AcStockAdjustmentM = "ims71160AcStockAdjustmentM";
        public const string AcStockReceiveM = "ims71170AcStockReceiveM";
        public const string AcStockIssueM = "ims71180AcStockIssueM";
        public const string AcStockWriteOffM = "ims71190AcStockWriteOffM";
        public const string AcStockTransitM = "ims71200AcStockTransitM";
        public const string AcStockTransferM = "ims71210AcStockTransferM";
        public const string AcStockAssemblyM = "ims71220AcStockAssemblyM";
        public const string AcSupPurchaseOrderReqM = "ims71230AcSupPurchaseOrderReqM";
        public const string AcSupQuotationReqM = "ims71240AcSupQuotationReqM";
        public const string AcSupPurchaseOrderM = "ims71250AcSupPurchaseOrderM";
        public const string AcSupGoodsReceiveNoteM = "ims71260AcSupGoodsReceiveNoteM";
        public const string AcSupGoodsReturnNoteM = "ims71270AcSupGoodsReturnNoteM";
        public const string AcSupInvoiceM = "ims71280AcSupInvoiceM";
        public const string AcSupCreditNoteM = "ims71290AcSupCreditNoteM";
        public const string AcSupCashPurchaseM = "ims71300AcSupCashPurchaseM";
        public const string AcCusQuotationM = "ims71310AcCusQuotationM";
        public const string AcCusSalesOrderM = "ims71320AcCusSalesOrderM";
        public const string AcCusDeliveryOrderM = "ims71330AcCusDeliveryOrderM";
        public const string AcCusDeliveryReturnM = "ims71340AcCusDeliveryReturnM";
        public const string AcCusInvoiceM = "ims71350AcCusInvoiceM";
        public const string AcCusCreditNoteM = "ims71360AcCusCreditNoteM";
        public const string AcCusPackingListM = "ims71370AcCusPackingListM";
        public const string AcSupPurchasePlanM = "ims71380AcSupPurchasePlanM";
        public const string AcStockAlertM = "ims71390AcStockAlertM";
        public const string AcStockPriceUpdaterM = "ims71400AcStockPriceUpdaterM";
        public const string AcSupPaymentM = "ims71410AcSupPaymentM";
        public const string AcCusReceiptM = "ims71420AcCusReceiptM";
        /// <summary>
        /// AcCSMINCardPoint and AcCSMMifareTrx both contain "AcCSM". Because this name ends in M,
        /// EndsWith("M") matches it along with AcVoucherM, AcStockTakeM and the other M entries.
        /// </summary>
        public const string AcCSM = "ims71430AcCSM";
        /// <summary>
        /// A plain run of non-Ac names starts here; many end in "Listing", but others such as
        /// StockSalesAnalysisDetail or CustomerRanking do not, so that suffix does not mark every
        /// listing-style entry.
        /// </summary>
        public const string StockCardListing = "ims71440StockCardListing";
        public const string SupplierListing = "ims71450SupplierListing";
        public const string StockBreakevenListing = "ims71460StockBreakevenListing";
        public const string StockSalesAnalysisDetail = "ims71470StockSalesAnalysisDetail";
        public const string StockSalesAnalysisSummary = "ims71480StockSalesAnalysisSummary";
        public const string SalesAnalysis = "ims71490SalesAnalysis";
        public const string SalesGrossProfitAnalysis = "ims71500SalesGrossProfitAnalysis";
        public const string StockPurchaseAnalysisDetail = "ims71510StockPurchaseAnalysisDetail";
        public const string StockPurchaseAnalysisSummary = "ims71520StockPurchaseAnalysisSummary";
        public const string StockBalanceListing = "ims71530StockBalanceListing";
        public const string StockReorderListing = "ims71540StockReorderListing";
        public const string StockPriceAnalysis = "ims71550StockPriceAnalysis";
        public const string StockActivityListing = "ims71560StockActivityListing";
        public const string CustomerRanking = "ims71570CustomerRanking";
        public const string SupplierRanking = "ims71580SupplierRanking";
        public const string CustomerActivityListing = "ims71590CustomerActivityListing";
        public const string SupplierActivityListing = "ims71600SupplierActivityListing";
        /// <summary>
        /// StockClosingValueListing is not contained in the four StockClosingValueMonthly entries
        /// at 72860 to 72890; they share only "StockClosingValue".
        /// </summary>
        public const string StockClosingValueListing = "ims71610StockClosingValueListing";
        public const string StockAgingListing = "ims71620StockAgingListing";
        public const string CusQuotationListing = "ims71630CusQuotationListing";
        public const string CusQuotationOutstandingListing = "ims71640CusQuotationOutstandingListing";
        public const string CusSalesOrderListing = "ims71650CusSalesOrderListing";
        public const string CusSalesOrderOutstandingListing = "ims71660CusSalesOrderOutstandingListing";
        public const string CusDeliveryOrderListing = "ims71670CusDeliveryOrderListing";
        public const string CusDeliveryOrderOustandingListing = "ims71680CusDeliveryOrderOustandingListing";
        public const string CusDeliveryReturnListing = "ims71690CusDeliveryReturnListing";
        public const string CusInvoiceListing = "ims71700CusInvoiceListing";
        public const string CusSalesZeroPriceListing = "ims71710CusSalesZeroPriceListing";
        public const string CusSalesBelowCostListing = "ims71720CusSalesBelowCostListing";
        public const string CusCreditNoteListing = "ims71730CusCreditNoteListing";
        public const string CusPackingListListing = "ims71740CusPackingListListing";
        public const string CusReceiptListing = "ims71750CusReceiptListing";
        public const string CusCashSalesListing = "ims71760CusCashSalesListing";
        public const string CusStatementListing = "ims71770CusStatementListing";
        public const string CusAgingListing = "ims71780CusAgingListing";
        public const string CusOverdueListing = "ims71790CusOverdueListing";
        public const string SupStatementListing = "ims71800SupStatementListing";
        public const string SupAgingListing = "ims71810SupAgingListing";
        public const string SupOverdueListing = "ims71820SupOverdueListing";
        public const string AcStockMatrixM = "ims71830AcStockMatrixM";
        public const string CusAgingSummaryListing = "ims71840CusAgingSummaryListing";
        public const string SupAgingSummaryListing = "ims71850SupAgingSummaryListing";
        /// <summary>
        /// StockBarcodeLabelByDocument, one step later, contains this name in full.
        /// </summary>
        public const string StockBarcodeLabel = "ims71860StockBarcodeLabel";
        public const string StockBarcodeLabelByDocument = "ims71870StockBarcodeLabelByDocument";
        public const string DebtorLedgerListing = "ims71880DebtorLedgerListing";
        public const string CreditorLedgerListing = "ims71890CreditorLedgerListing";
        public const string TrialBalanceListing = "ims71900TrialBalanceListing";
        public const string ProfitAndLossListing = "ims71910ProfitAndLossListing";
        public const string BalanceSheetListing = "ims71920BalanceSheetListing";
        public const string AccountTransactionListing = "ims71930AccountTransactionListing";
        public const string GeneralLedgerListing = "ims71940GeneralLedgerListing";
        public const string AcSupDebitNoteM = "ims71950AcSupDebitNoteM";
        public const string AcSupAdjustmentM = "ims71960AcSupAdjustmentM";
        /// <summary>
        /// The supplier and customer quick invoice entries sit at 71970 and 72010, four steps
        /// apart, with the skipped 71980 between them.
        /// </summary>
        public const string AcSupQuickInvoiceM = "ims71970AcSupQuickInvoiceM";
        /// <summary>
        /// 71980 is skipped before this entry. Below, 72020 and 72040 are skipped around
        /// AcJournalEntryM.
        /// </summary>
        public const string AcCusDebitNoteM = "ims71990AcCusDebitNoteM";
        public const string AcCusAdjustmentM = "ims72000AcCusAdjustmentM";
        public const string AcCusQuickInvoiceM = "ims72010AcCusQuickInvoiceM";
        public const string AcJournalEntryM = "ims72030AcJournalEntryM";
        public const string AcAccountOpenBalance = "ims72050AcAccountOpenBalance";
        /// <summary>
        /// BankReconStatement is contained in BankReconStatementByPeriod at 72940, while
        /// AcBankReconM at 72070 shares only "BankRecon".
        /// </summary>
        public const string BankReconStatement = "ims72060BankReconStatement";
        public const string AcBankReconM = "ims72070AcBankReconM";
        public const string AcGSTPurchaseSupplyListing = "ims72080AcGSTPurchaseSupplyListing";
        public const string StockTransitOutstandingListing = "ims72090StockTransitOutstandingListing";
        /// <summary>
        /// GSTTaxCodeDailySummary, SLTTaxCodeDailySummary and SVTTaxCodeDailySummary all end in
        /// "TaxCodeDailySummary", so that suffix selects all three.
        /// </summary>
        public const string GSTTaxCodeDailySummary = "ims72100GSTTaxCodeDailySummary";
        public const string CashBookListing = "ims72110CashBookListing";
        public const string ChartOfAccountListing = "ims72120ChartOfAccountListing";
        /// <summary>
        /// SupPurchaseOrderOutstandingListing does not contain "SupPurchaseOrderListing", since
        /// "Outstanding" sits before "Listing"; the same holds for the other Outstanding and
        /// Oustanding pairs.
        /// </summary>
        public const string SupPurchaseOrderListing = "ims72130SupPurchaseOrderListing";
        public const string SupPurchaseOrderOutstandingListing = "ims72140SupPurchaseOrderOutstandingListing";
        public const string SupplierOpenBalanceListing = "ims72150SupplierOpenBalanceListing";
        public const string CustomerOpenBalanceListing = "ims72160CustomerOpenBalanceListing";
        public const string CusDebitNoteListing = "ims72170CusDebitNoteListing";
        public const string ArticleActivityListing = "ims72180ArticleActivityListing";
        public const string ArticleSalesAnalysisDetail = "ims72190ArticleSalesAnalysisDetail";
        public const string ArticleSalesAnalysisSummary = "ims72200ArticleSalesAnalysisSummary";
        public const string SupInvoiceListing = "ims72210SupInvoiceListing";
        public const string SupCreditNoteListing = "ims72220SupCreditNoteListing";
        public const string SupDebitNoteListing = "ims72230SupDebitNoteListing";
        public const string SupPaymentListing = "ims72240SupPaymentListing";
        /// <summary>
        /// Reuses 72240 from SupPaymentListing. The two values differ only in the name part,
        /// "SupPaymentListing" against "SupPaymenttListing", so a one-letter edit here makes it
        /// equal to the line above.
        /// </summary>
        public const string SupPaymenttListing = "ims72240SupPaymenttListing";
        public const string SupQuotationListing = "ims72250SupQuotationListing";
        public const string SupQuotationOutstandingListing = "ims72260SupQuotationOutstandingListing";
        public const string SupGoodsReceiveNoteListing = "ims72270SupGoodsReceiveNoteListing";
        public const string SupGoodsReceiveNoteOustandingListing = "ims72280SupGoodsReceiveNoteOustandingListing";
        public const string MemberPointStatementListing = "ims72290MemberPointStatementListing";
        /// <summary>
        /// GTOTenantListing and GTOTenantPendingSalesListing share only "GTOTenant"; neither value
        /// contains the other.
        /// </summary>
        public const string GTOTenantListing = "ims72300GTOTenantListing";
        public const string GTOTenantPendingSalesListing = "ims72310GTOTenantPendingSalesListing";
        /// <summary>
        /// Reuses 72310 from GTOTenantPendingSalesListing; the name part keeps the two values
        /// distinct.
        /// </summary>
        public const string POSSalesSummaryTerminalListing = "ims72310POSSalesSummaryTerminalListing";
        /// <summary>
        /// StockTopSalesAnalysisByLocation at 72700 contains this name, while POSStockTopSales at
        /// 70630 does not.
        /// </summary>
        public const string StockTopSalesAnalysis = "ims72320StockTopSalesAnalysis";
        public const string SubCompanyLocationSalesSummary = "ims72330SubCompanyLocationSalesSummary";
        public const string SubCompanyPOSSalesSummary = "ims72340SubCompanyPOSSalesSummary";
        public const string SubCompanyPOSStockSalesSummary = "ims72350SubCompanyPOSStockSalesSummary";
        /// <summary>
        /// These Ac-prefixed listings share their stem with the M entries, for example
        /// AcStockAdjustmentListing and AcStockAdjustmentM both begin their names with
        /// "AcStockAdjustment".
        /// </summary>
        public const string AcStockAdjustmentListing = "ims72360AcStockAdjustmentListing";
        public const string AcStockReceiveListing = "ims72370AcStockReceiveListing";
        public const string AcStockIssueListing = "ims72380AcStockIssueListing";
        public const string AcStockWriteOffListing = "ims72390AcStockWriteOffListing";
        public const string AcJournalEntryListing = "ims72400AcJournalEntryListing";
        public const string LocationSalesAnalysisByPeriod = "ims72410LocationSalesAnalysisByPeriod";
        public const string SalesRefundListing = "ims72420SalesRefundListing";
        /// <summary>
        /// Contains StockSalesAnalysisSummary from 71480 in full, so "ByGroup" is the only text
        /// separating the two name parts.
        /// </summary>
        public const string StockSalesAnalysisSummaryByGroup = "ims72430StockSalesAnalysisSummaryByGroup";
        public const string CusAdvanceDocumentListing = "ims72440CusAdvanceDocumentListing";
        public const string SupAdvanceDocumentListing = "ims72450SupAdvanceDocumentListing";
        /// <summary>
        /// ProfitAndLossListing and BalanceSheetListing are not contained in their MultiLevel
        /// counterparts, because "MultiLevel" sits before "Listing".
        /// </summary>
        public const string ProfitAndLossMultiLevelListing = "ims72460ProfitAndLossMultiLevelListing";
        public const string BalanceSheetMultiLevelListing = "ims72470BalanceSheetMultiLevelListing";
        /// <summary>
        /// The lower-case "and" is part of the value; name parts elsewhere in the class write
        /// "And", as in CusCreditNoteAndTaxInvoiceListing, and an ordinal match needs this exact
        /// casing.
        /// </summary>
        public const string SalesmanSalesandCollectionListing = "ims72480SalesmanSalesandCollectionListing";
        public const string CusCreditNoteAndTaxInvoiceListing = "ims72490CusCreditNoteAndTaxInvoiceListing";
        public const string CusDebitNoteAndTaxInvoiceListing = "ims72500CusDebitNoteAndTaxInvoiceListing";
        public const string SupCreditNoteAndTaxInvoiceListing = "ims72510SupCreditNoteAndTaxInvoiceListing";
        public const string SupDebitNoteAndTaxInvoiceListing = "ims72520SupDebitNoteAndTaxInvoiceListing";
        /// <summary>
        /// CusBadDebtListing is not inside CusBadDebtRecoveryListing, since "Recovery" sits before
        /// "Listing"; the supplier pair at 72540 and 72560 follows the same pattern.
        /// </summary>
        public const string CusBadDebtListing = "ims72530CusBadDebtListing";
        public const string SupBadDebtListing = "ims72540SupBadDebtListing";
        public const string CusBadDebtRecoveryListing = "ims72550CusBadDebtRecoveryListing";
        public const string SupBadDebtRecoveryListing = "ims72560SupBadDebtRecoveryListing";
        /// <summary>
        /// Shares "Account" and "TransactionListing" with AccountTransactionListing at 71930, but
        /// neither value contains the other.
        /// </summary>
        public const string AccountGSTTransactionListing = "ims72570AccountGSTTransactionListing";
        public const string AcCurrencyUnrealizedGainLossM = "ims72580AcCurrencyUnrealizedGainLossM";
        public const string CreditCardHistoryListing = "ims72590CreditCardHistoryListing";
        public const string POSPromotionSalesSummary = "ims72600POSPromotionSalesSummary";

        /// <summary>
        /// 72610 and 72620 are not used by any constant here.
        /// </summary>
        public const string CusReceiptPDCListing = "ims72630CusReceiptPDCListing";
        public const string SupPaymentPDCListing = "ims72640SupPaymentPDCListing";
        public const string SupPurchaseRequestListing = "ims72650SupPurchaseRequestListing";
        public const string SupPurchaseRequestOutstandingListing = "ims72660SupPurchaseRequestOutstandingListing";
        /// <summary>
        /// Both commission entries begin with "SalesmanCommissionBy"; SalesmanDirectCommission at
        /// 72760 does not.
        /// </summary>
        public const string SalesmanCommissionByItemPrice = "ims72670SalesmanCommissionByItemPrice";
        public const string SalesmanCommissionByCollection = "ims72680SalesmanCommissionByCollection";
        public const string StockSalesAnalysisBySerialNumber = "ims72690StockSalesAnalysisBySerialNumber";
        public const string StockTopSalesAnalysisByLocation = "ims72700StockTopSalesAnalysisByLocation";
        /// <summary>
        /// StockTransferListing and StockTransitListing share "StockTrans", so a prefix test
        /// shorter than the full name part matches both.
        /// </summary>
        public const string StockTransferListing = "ims72710StockTransferListing";
        public const string StockTransitListing = "ims72720StockTransitListing";
        public const string AcSupPaymentPDCM = "ims72730AcSupPaymentPDCM";
        public const string AcCusReceiptPDCM = "ims72740AcCusReceiptPDCM";
        public const string GSTMalaysiaSummary = "ims72750GSTMalaysiaSummary";
        public const string SalesmanDirectCommission = "ims72760SalesmanDirectCommission";
        public const string SystemAuditTrail = "ims72770SystemAuditTrail";
        public const string CusAdjustmentListing = "ims72780CusAdjustmentListing";
        public const string SupAdjustmentListing = "ims72790SupAdjustmentListing";
        public const string SLTSupplyListing = "ims72800SLTSupplyListing";
        public const string SVTSupplyListing = "ims72810SVTSupplyListing";
        public const string SLTTaxCodeDailySummary = "ims72820SLTTaxCodeDailySummary";
        public const string SVTTaxCodeDailySummary = "ims72830SVTTaxCodeDailySummary";
        /// <summary>
        /// Here SVT and SLT come at the end of the name, while the tax code summaries above put
        /// them first, so one prefix or suffix test does not match both groups.
        /// </summary>
        public const string SSTMalaysiaSummarySVT = "ims72840SSTMalaysiaSummarySVT";
        public const string SSTMalaysiaSummarySLT = "ims72850SSTMalaysiaSummarySLT";
        public const string StockClosingValueMonthlyCompanySummary = "ims72860StockClosingValueMonthlyCompanySummary";
        public const string StockClosingValueMonthlyCompanyDetail = "ims72870StockClosingValueMonthlyCompanyDetail";
        public const string StockClosingValueMonthlyLocationSummary = "ims72880StockClosingValueMonthlyLocationSummary";
        public const string StockClosingValueMonthlyLocationDetail = "ims72890StockClosingValueMonthlyLocationDetail";
        /// <summary>
        /// Does not contain "AcStockTransferM", because "Receive" sits between "Transfer" and "M";
        /// likewise AcStockQuickAssemblyM below does not contain "AcStockAssemblyM".
        /// </summary>
        public const string AcStockTransferReceiveM = "ims72900AcStockTransferReceiveM";
        public const string AcStockQuickAssemblyM = "ims72910AcStockQuickAssemblyM";
        public const string BankTransactionListing = "ims72920BankTransactionListing";
        public const string AccountMonthEndListing = "ims72930AccountMonthEndListing";
        public const string BankReconStatementByPeriod = "ims72940BankReconStatementByPeriod";
        /// <summary>
        /// MifareCardPivotListing does not contain "MifareCardListing", so the two need separate
        /// checks.
        /// </summary>
        public const string MifareCardListing = "ims72950MifareCardListing";
        /// <summary>
        /// Breaks the step of 10. 72951 sits one past MifareCardListing's 72950, and the next entry
        /// returns to 72960.
        /// </summary>
        public const string MifareCardPivotListing = "ims72951MifareCardPivotListing";
        public const string PriceCheckerStoreListing = "ims72960PriceCheckerStoreListing";
        public const string POSDiscountCodeListing = "ims72970POSDiscountCodeListing";
        public const string AcStockLocationAlertM = "ims72980AcStockLocationAlertM";
        /// <summary>
        /// Writes "Pos" where every other name in the class writes "POS", so Contains("POS") with
        /// ordinal comparison misses this value.
        /// </summary>
        public const string AcPosUserGroupListing = "ims72990AcPosUserGroupListing";
        public const string AcStockTransitReqM = "ims73000AcStockTransitReqM";
        /// <summary>
        /// The MR entries mix the Ac prefix, AcMRTechnician and the two M entries, with bare names,
        /// MRBilling and MRProfitAndLoss.
        /// </summary>
        public const string AcMRTechnician = "ims73010AcMRTechnician";
        public const string AcMRServiceScheduleM = "ims73020AcMRServiceScheduleM";
        public const string AcMRServiceCardM = "ims73030AcMRServiceCardM";
        public const string MRBilling = "ims73040MRBilling";
        public const string MRProfitAndLoss = "ims73050MRProfitAndLoss";

        /// <summary>
        /// 73060 through 73190 are not used; numbering restarts at 73200.
        /// </summary>
        public const string AcEInvoiceTransactionM = "ims73200AcEInvoiceTransactionM";
        public const string AcEInvoiceConsolidateM = "ims73210AcEInvoiceConsolidateM";
        public const string AcCusRefundNoteM = "ims73220AcCusRefundNoteM";
        public const string AcSupRefundNoteM = "ims73230AcSupRefundNoteM";
        public const string SupGoodsReturnNoteListing = "ims73240SupGoodsReturnNoteListing";
        public const string CusRefundNoteListing = "ims73250CusRefundNoteListing";
        public const string SupRefundNoteListing = "ims73260SupRefundNoteListing";
        /// <summary>
        /// Shares "EInvoiceTransaction" with AcEInvoiceTransactionM at 73200 but lacks the Ac
        /// prefix, so neither value contains the other.
        /// </summary>
        public const string EInvoiceTransactionListing = "ims73270EInvoiceTransactionListing";
        public const string WSServiceReminderListing = "ims73280WSServiceReminderListing";
        public const string WorkshopSalesListing = "ims73290WorkshopSalesListing";
        public const string MechanicSalesProfitListing = "ims73300MechanicSalesProfitListing";
        public const string MechanicCommissionListing = "ims73310MechanicCommissionListing";
        public const string ServiceTaxBorangLampiranAListing = "ims73320ServiceTaxBorangLampiranAListing";
        public const string AcWSCusServiceAppointmentListing = "ims73330AcWSCusServiceAppointmentListing";
        /// <summary>
        /// EInvoiceConsolidateInvoiceListing and EInvoiceConsolidateInvoiceSubmitReminder share
        /// "EInvoiceConsolidateInvoice"; AcEInvoiceConsolidateM shares only "EInvoiceConsolidate".
        /// </summary>
        public const string EInvoiceConsolidateInvoiceListing = "ims73340EInvoiceConsolidateInvoiceListing";
        public const string EInvoiceConsolidateInvoiceSubmitReminder = "ims73350EInvoiceConsolidateInvoiceSubmitReminder";
        /// <summary>
        /// The only name in the class built around "Voucher" apart from AcVoucherM at 70940.
        /// </summary>
        public const string AutoApplyVoucherHistory = "ims73360AutoApplyVoucherHistory";
        /// <summary>
        /// Highest number in the list; nothing here uses 73380 or above.
        /// </summary>
        public const string StockSalesAnalysisByBatchNumber = "ims73370StockSalesAnalysisByBatchNumber";

    }
}
