/*
 * Declares plain data holders with no methods. They cover report filter input (ReportFilter and a
 * string-only companion, GalsaRoReportFilter), per-user settings, document-type name constants,
 * import query input, import rows at header and line level, stock match totals and a customer
 * quotation header. No type in this file refers to another; only ReportFilter points outward, to
 * lists of ItemInfo and CurrencyInfo. Every property is an auto-property with no initializer, so a
 * new instance holds null for strings, lists and nullable values, 0 for int and decimal, and
 * DateTime.MinValue for plain DateTime fields.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web
{
    #region ReportFilter

    /// <summary>
    /// Most criteria here share one shape: a selected list plus a From and a To string. Nothing
    /// here checks one field against another, so a filter can carry both a selection and a range
    /// for the same dimension.
    /// </summary>
    public class ReportFilter
    {
        #region Parameters

        public string AcCompanyID { get; set; }

        public string AcUserID { get; set; }

        /// <summary>
        /// Nullable, so "not given" is null rather than DateTime.MinValue. Nothing here stops
        /// AtDate being set together with the StartDate and EndDate pair.
        /// </summary>
        public DateTime? AtDate { get; set; }

        /// <summary>
        /// StartDate and EndDate are independent nullables; nothing here requires StartDate to be
        /// on or before EndDate, or both to be set together.
        /// </summary>
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        #region FilterCriteria

        /// <summary>
        /// 3=Row Selection,4=All
        /// </summary>
        public int FilterCriteriaType { get; set; }

        /// <summary>
        /// A single string, unlike the dimensions below, each of which takes a list plus a From and
        /// a To bound.
        /// </summary>
        public string DocumentType { get; set; }

        /// <summary>
        /// Defaults to null, not an empty list, so a foreach over it on a filter that never set it
        /// throws a NullReferenceException.
        /// </summary>
        public List<ItemInfo> DocumentsSelected { get; set; }

        /// <summary>
        /// Both bounds are plain strings that are neither parsed nor ordered here, and either may
        /// be null on its own.
        /// </summary>
        public string DocumentFrom { get; set; }

        public string DocumentTo { get; set; }

        public List<ItemInfo> CustomersSelected { get; set; }

        public string CustomerFrom { get; set; }

        public string CustomerTo { get; set; }

        public List<ItemInfo> EmailGroupsSelected { get; set; }

        public string EmailGroupFrom { get; set; }

        public string EmailGroupTo { get; set; }

        public List<ItemInfo> WhatsappGroupsSelected { get; set; }

        public string WhatsappGroupFrom { get; set; }

        public string WhatsappGroupTo { get; set; }

        public List<ItemInfo> SalesmansSelected { get; set; }

        public string SalesmanFrom { get; set; }

        public string SalesmanTo { get; set; }

        public List<ItemInfo> AccessibleLocationsSelected { get; set; }

        public string AccessibleLocationFrom { get; set; }

        public string AccessibleLocationTo { get; set; }

        /// <summary>
        /// The only selection list typed to CurrencyInfo rather than ItemInfo, so currency picks
        /// carry a different element type from every other dimension.
        /// </summary>
        public List<CurrencyInfo> CurrenciesSelected { get; set; }

        public string CurrencyFrom { get; set; }

        public string CurrencyTo { get; set; }

        public List<ItemInfo> CustomerGroupsSelected { get; set; }

        public string CustomerGroupFrom { get; set; }

        public string CustomerGroupTo { get; set; }

        public List<ItemInfo> CustomerUDGroupsSelected { get; set; }

        public string CustomerUDGroupFrom { get; set; }

        public string CustomerUDGroupTo { get; set; }

        /// <summary>
        /// The only dimension here with an extra single-ID field beside its list and bounds;
        /// nothing here reconciles AccountTypeID with AccountTypesSelected.
        /// </summary>
        public string AccountTypeID { get; set; }

        public List<ItemInfo> AccountTypesSelected { get; set; }

        public string AccountTypeFrom { get; set; }

        public string AccountTypeTo { get; set; }

        public List<ItemInfo> AreasSelected { get; set; }

        public string AreaFrom { get; set; }

        public string AreaTo { get; set; }

        #endregion

        #region FilterOptions

        /// <summary>
        /// Every option in this region is nullable, so null ("not specified") differs from an
        /// explicit false or 0; ShowDetails, for example, has three states: null, false and true.
        /// </summary>
        public bool? ShowDetails { get; set; }

        public bool? SuppressZero { get; set; }

        public bool? EnabledExtraDocumentInfo { get; set; }

        /// <summary>
        /// CBNone = 0,CBCustom = 3,CBMonth = 5
        /// </summary>
        public int? TermOption { get; set; }

        /// <summary>
        /// 1=Customer,2=Supplier
        /// </summary>
        public int? StatementType { get; set; }

        /// <summary>
        /// 0=Customer,1=Supplier,2=Filter By Payment Settlement
        /// </summary>
        public int? ReportType { get; set; }

        /// <summary>
        /// 1=Matching,2=Daily
        /// </summary>
        public int? AgingType { get; set; }

        /// <summary>
        /// 0=Document Date,1=Document Date, Due Date,2=Document Date, Aging Date
        /// </summary>
        public int? AgingOption { get; set; }

        public bool? AgedwithTerm { get; set; }

        /// <summary>
        /// WithPDC and SUMwithPDCAmount are separate nullable flags; this class makes neither
        /// depend on the other, so both, either or neither can be set.
        /// </summary>
        public bool? WithPDC { get; set; }

        public bool? SUMwithPDCAmount { get; set; }

        public bool? ShowAllowPrintOnly { get; set; }

        /// <summary>
        /// AgingColumn1 through AgingColumn11 are eleven separate nullable ints rather than a list,
        /// so their count is fixed at eleven and each can be null on its own. Nothing here orders
        /// them or checks that a later column exceeds an earlier one.
        /// </summary>
        public int? AgingColumn1 { get; set; }

        public int? AgingColumn2 { get; set; }

        public int? AgingColumn3 { get; set; }

        public int? AgingColumn4 { get; set; }

        public int? AgingColumn5 { get; set; }

        public int? AgingColumn6 { get; set; }

        public int? AgingColumn7 { get; set; }

        public int? AgingColumn8 { get; set; }

        public int? AgingColumn9 { get; set; }

        public int? AgingColumn10 { get; set; }

        public int? AgingColumn11 { get; set; }

        /// <summary>
        /// A nullable int whose accepted values this class does not define, unlike the options
        /// above that carry code lists.
        /// </summary>
        public int? GroupingOption { get; set; }

        #endregion

        #endregion
    }

    /// <summary>
    /// Nine string filters with no lists and no From/To pairs. Compared with ReportFilter it has no
    /// CustomerGroup or CustomerUDGroup entry and adds AccountFilter; no code here converts one
    /// class into the other.
    /// </summary>
    public class GalsaRoReportFilter
    {
        public string CustomersFilter { get; set; }

        public string DocumentsFilter { get; set; }

        public string EmailGroupFilter { get; set; }

        public string WhatsappGroupFilter { get; set; }

        public string AccessibleLocationFilter { get; set; }

        public string SalesmanFilter { get; set; }

        public string AreaFilter { get; set; }

        public string AccountFilter { get; set; }

        public string CurrencyFilter { get; set; }
    }

    #endregion

    #region Others

    /// <summary>
    /// Carries AcUserID and AcCompanyID with per-user settings. Most on/off settings (UseTabbedMDI,
    /// the ShowTip entries, the Lock entries, IsCopyWith entries) are strings rather than bools, so
    /// their accepted values are a convention this class does not enforce.
    /// </summary>
    public class AcUserSystemSetting
    {
        public string AcUserID { get; set; }

        /// <summary>
        /// A string, not a System.Globalization.CultureInfo, so a culture name stored here is not
        /// checked until something converts it.
        /// </summary>
        public string CultureInfo { get; set; }

        public string LayoutName { get; set; }

        public string UseTabbedMDI { get; set; }

        public string ShowTipOfTheDayOnStartup { get; set; }

        public string AcCompanyID { get; set; }

        public string CreateBy { get; set; }

        /// <summary>
        /// CreateDate and EditDate are non-nullable, so a record that never sets them reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime CreateDate { get; set; }

        public string EditBy { get; set; }

        public DateTime EditDate { get; set; }

        /// <summary>
        /// A plain int defaulting to 0; this class gives it no update rule.
        /// </summary>
        public int Stamp { get; set; }

        public string ShowSelectDefaultCompanyOnStartup { get; set; }

        /// <summary>
        /// ShowMostVisitedMaxCount and ShowRecentClosedMaxCount are the only int counts among the
        /// settings; they default to 0, and nothing here bounds them, so negative values are
        /// accepted.
        /// </summary>
        public int ShowMostVisitedMaxCount { get; set; }

        public int ShowRecentClosedMaxCount { get; set; }

        public string ShowCreateFiscalYearInAdvance { get; set; }

        public string ShowCreateGSTProfileInAdvance { get; set; }

        /// <summary>
        /// AcCustomerIDCashSales, AcSalesmanIDCashSales and AcPersonalIDCashSales are ID strings
        /// that are not checked for existence here.
        /// </summary>
        public string AcCustomerIDCashSales { get; set; }

        public string AcSalesmanIDCashSales { get; set; }

        public string AcPersonalIDCashSales { get; set; }

        public string AcTerminalID { get; set; }

        public string LockLocation { get; set; }

        public string LockDocumentNumber { get; set; }

        public string LockHideShowDetailGridColumn { get; set; }

        public string IsShowActionBeforeExit { get; set; }

        public string AcPurchaseGroupMID { get; set; }

        public string ShowTipOfGSTChangesOnStartup { get; set; }

        public string ShowTipOfSSTChangesOnStartup { get; set; }

        public string StockDescription1SearchOption { get; set; }

        public string ShowTipOfEInvoiceChangesOnStartup { get; set; }

        public string IsCopyWithColumnHeader { get; set; }

        public string IsCopyWithFocusedColumnValue { get; set; }
    }

    /// <summary>
    /// The constant values match the prefixes of the MID and DID property names in the import row
    /// classes below, for example AcCusInvoice in AcCusInvoiceMID. Being const, each value is
    /// copied into every calling assembly at compile time, so a change reaches callers only after
    /// they are rebuilt.
    /// </summary>
    public class DocumentObjects
    {
        public const string CustomerInvoice = "AcCusInvoice";

        public const string CustomerSalesOrder = "AcCusSalesOrder";

        public const string CustomerQuotation = "AcCusQuotation";

        public const string CustomerCreditNote = "AcCusCreditNote";
    }

    #endregion

    #region ImportDocument
    /// <summary>
    /// Each IsFilter string is named to pair with a value field: IsFilterCurrency with CurrencyID,
    /// IsFilterCustomer with CustomerID, IsFilterSupplier with SupplierID, IsFilterDate with
    /// DateFrom and DateTo, and IsFilteredPurchaseGroup with PurchaseGroupMID. The flags are
    /// strings, not bools.
    /// </summary>
    public class ImportDocumentFilter
    {
        public string CompanyID { get; set; }

        public string CurrencyID { get; set; }

        public string CustomerID { get; set; }

        /// <summary>
        /// A single string despite the plural name; this class does not define how several
        /// locations would be packed into it.
        /// </summary>
        public string AccessibleLocations { get; set; }

        /// <summary>
        /// A free string; nothing here restricts it to the DocumentObjects constants.
        /// </summary>
        public string ObjectType { get; set; }

        public string PurchaseGroupMID { get; set; }

        public string IsFilteredPurchaseGroup { get; set; }

        public string UserID { get; set; }

        public string IsFilterCurrency { get; set; }

        public string IsFilterCustomer { get; set; }

        public string IsFilterDate { get; set; }

        public string IsFilterSupplier { get; set; }

        public string SupplierID { get; set; }

        /// <summary>
        /// DateFrom and DateTo are non-nullable, so an unset bound reads as DateTime.MinValue; a
        /// filter that sets only DateTo still carries DateFrom equal to DateTime.MinValue.
        /// </summary>
        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }
    }

    /// <summary>
    /// Apart from CurrencyRate, every field is a string, including dates and money totals.
    /// Arithmetic or date comparison on them needs parsing first, unlike the typed fields of
    /// CustomerQuotationHeader below.
    /// </summary>
    public class FullImportDocument
    {
        /// <summary>
        /// A string rather than a bool, the same form as Selected on PartialImportDocument.
        /// </summary>
        public string Selected { get; set; }

        /// <summary>
        /// Four ID fields, one per DocumentObjects name; nothing here requires exactly one of them
        /// to be filled.
        /// </summary>
        public string AcCusQuotationMID { get; set; }

        public string AcCusSalesOrderMID { get; set; }

        public string AcCusCreditNoteMID { get; set; }

        public string AcCusInvoiceMID { get; set; }

        public string AcCustomerID { get; set; }

        public string AcLocationID { get; set; }

        public string DocumentDate { get; set; }

        public string DeliveryDate { get; set; }

        public string AcTermID { get; set; }

        public string AcSalesmanID { get; set; }

        public string DocumentItemGrossTotal { get; set; }

        public string DocumentItemDiscountTotal { get; set; }

        public string DocumentItemTotalPrice { get; set; }

        public string DocumentDiscountType { get; set; }

        public string DocumentDiscountAmount { get; set; }

        public string DocumentNetAmount { get; set; }

        public string DocumentCentBalance { get; set; }

        public string DocumentFinalAmount { get; set; }

        public string AcCurrencyID { get; set; }

        /// <summary>
        /// The only non-string field, defaulting to 0. The Local amounts are separate strings, so
        /// nothing here keeps them equal to the foreign amounts times this rate.
        /// </summary>
        public decimal CurrencyRate { get; set; }

        public string DocumentLocalItemTotalPrice { get; set; }

        public string DocumentLocalDiscountAmount { get; set; }

        public string DocumentLocalNetAmount { get; set; }

        public string DocumentLocalCentBalance { get; set; }

        public string DocumentLocalFinalAmount { get; set; }

        public string RefDocumentNo { get; set; }

        public string DocumentRemark { get; set; }

        public string ExtraRemark1 { get; set; }

        public string ExtraRemark2 { get; set; }

        public string ExtraRemark3 { get; set; }

        public string ExtraRemark4 { get; set; }

        public string DocumentNote { get; set; }

        /// <summary>
        /// The with-GST and without-GST totals are stored side by side, and nothing here derives
        /// one from the other or from DocumentItemGSTAmount.
        /// </summary>
        public string DocumentItemGrossTotalWithGST { get; set; }

        public string DocumentItemGrossTotalWithoutGST { get; set; }

        public string DocumentItemDiscountAmountWithGST { get; set; }

        public string DocumentItemDiscountAmountWithoutGST { get; set; }

        public string DocumentItemTotalPriceWithGST { get; set; }

        public string DocumentItemTotalPriceWithoutGST { get; set; }

        public string DocumentItemGSTAmount { get; set; }

        public string DocumentItemLocalGSTAmount { get; set; }

        public string DocumentLocalItemGrossTotal { get; set; }

        public string DocumentLocalItemGrossTotalWithGST { get; set; }

        public string DocumentLocalItemGrossTotalWithoutGST { get; set; }

        public string DocumentLocalItemDiscountTotalWithGST { get; set; }

        public string DocumentLocalItemDiscountTotalWithoutGST { get; set; }

        public string IsCancel { get; set; }

        public string DocumentValidityTerm { get; set; }

        public string DocumentDeliveryTerm { get; set; }

        public string DocumentYourReference { get; set; }

        public string DocumentCC { get; set; }

        public string DocumentPaymentTerm { get; set; }

        public string ShipToRemark { get; set; }

        public string ShipToShipVia { get; set; }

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
        /// AcAccountJobID and AcAccountDepartmentID have matching Desc fields further down. Each ID
        /// and its description are stored separately, so they can disagree.
        /// </summary>
        public string AcAccountJobID { get; set; }

        public string AcAccountDepartmentID { get; set; }

        public string AcCustomerName { get; set; }

        public string AcTermDesc { get; set; }

        public string AcSalesmanName { get; set; }

        public string AcLocationDesc { get; set; }

        public string AcCompanyID { get; set; }

        public string AcCompanyName { get; set; }

        public string AcAccountJobDesc { get; set; }

        public string AcAccountDepartmentDesc { get; set; }

        public string SSTExemptionCertNumber { get; set; }
    }

    /// <summary>
    /// Line-level row carrying an item with its stock, tax and e-invoice details, plus match fields
    /// (MatchQuantity, ItemBalanceQuantity, MatchIsActive, MatchType, MatchDocumentNo,
    /// MatchItemNo). Unlike FullImportDocument, its money and quantity fields are decimals.
    /// </summary>
    public class PartialImportDocument
    {
        public string Selected { get; set; }

        /// <summary>
        /// MatchQuantity and ItemBalanceQuantity are independent decimals; no rule here ties either
        /// one to ItemQuantity or keeps MatchQuantity within the balance.
        /// </summary>
        public decimal MatchQuantity { get; set; }

        public decimal ItemBalanceQuantity { get; set; }

        /// <summary>
        /// Each document kind has a DID and MID pair, four pairs in all, named after the
        /// DocumentObjects values; any combination of them may be set.
        /// </summary>
        public string AcCusCreditNoteDID { get; set; }

        public string AcCusCreditNoteMID { get; set; }
        
        public string AcCusQuotationDID { get; set; }

        public string AcCusQuotationMID { get; set; }

        public string AcCusSalesOrderDID { get; set; }

        public string AcCusSalesOrderMID { get; set; }

        public string AcCusInvoiceDID { get; set; }

        public string AcCusInvoiceMID { get; set; }

        /// <summary>
        /// ItemNo is an int while ItemDisplaySeq is a string, so display order and item number are
        /// separate values.
        /// </summary>
        public int ItemNo { get; set; }

        public string ItemDisplaySeq { get; set; }

        public string AcCompanyID { get; set; }

        public string AcStockID { get; set; }

        public string AcStockUOMID { get; set; }

        public decimal ItemUnitPrice { get; set; }

        public decimal ItemQuantity { get; set; }

        public decimal ItemGrossTotal { get; set; }

        public string ItemDiscountType { get; set; }

        public decimal ItemDiscountAmount { get; set; }

        public decimal ItemTotalPrice { get; set; }

        public decimal ItemCurrencyRate { get; set; }

        public decimal ItemLocalGrossTotal { get; set; }

        public decimal ItemLocalDiscountAmount { get; set; }

        public decimal ItemLocalTotalPrice { get; set; }

        public string ItemRemark1 { get; set; }

        public string ItemRemark2 { get; set; }

        public string ItemRemark3 { get; set; }

        public string AcTaxID { get; set; }

        public string ItemIsGSTInclusive { get; set; }

        /// <summary>
        /// An int, so this percentage holds whole numbers only: 6 fits, 6.5 does not.
        /// </summary>
        public int ItemGSTPercent { get; set; }

        public decimal ItemUnitPriceInput { get; set; }

        public decimal ItemUnitPriceWithGST { get; set; }

        public decimal ItemUnitPriceWithoutGST { get; set; }

        public decimal ItemGrossTotalWithGST { get; set; }

        public decimal ItemGrossTotalWithoutGST { get; set; }

        public decimal ItemDiscountAmountWithGST { get; set; }

        public decimal ItemDiscountAmountWithoutGST { get; set; }

        public decimal ItemTotalPriceWithGST { get; set; }

        public decimal ItemTotalPriceWithoutGST { get; set; }

        public decimal ItemGSTAmount { get; set; }

        public decimal ItemLocalGSTAmount { get; set; }

        public decimal ItemLocalGrossTotalWithGST { get; set; }

        public decimal ItemLocalGrossTotalWithoutGST { get; set; }

        public decimal ItemLocalDiscountAmountWithGST { get; set; }

        public decimal ItemLocalDiscountAmountWithoutGST { get; set; }

        public decimal ItemLocalTotalPriceWithGST { get; set; }

        public decimal ItemLocalTotalPriceWithoutGST { get; set; }

        public string ItemIsCapitalGoods { get; set; }

        public string AccountNoItem { get; set; }

        public string AccountNoGST { get; set; }

        public string AcAccountJobID { get; set; }

        public string AcAccountDepartmentID { get; set; }

        public string StockDescription1 { get; set; }

        public string StockDescription2 { get; set; }

        public string StockUOMRate { get; set; }

        public string StockBarcode { get; set; }

        public string AcStockBrandID { get; set; }

        public string AcStockCategoryID { get; set; }

        public string AcStockGroupID { get; set; }

        public string AcStockColorID { get; set; }

        public string AcStockSizeID { get; set; }

        public string AcStockUDGroup1ID { get; set; }

        public string AcStockUDGroup2ID { get; set; }

        public string AcStockUDGroup3ID { get; set; }

        public string StockArticleNo { get; set; }

        public string StockISBN { get; set; }

        public string AcStockUOMIDBaseID { get; set; }

        public string AcStockUOMDesc { get; set; }

        public string AcStockUOMDescBase { get; set; }

        public string AcStockBrandDesc { get; set; }

        public string AcStockCategoryDesc { get; set; }

        public string AcStockGroupDesc { get; set; }

        public string AcStockColorDesc { get; set; }

        public string AcStockSizeDesc { get; set; }

        public string AcStockUDGroup1Desc { get; set; }

        public string AcStockUDGroup2Desc { get; set; }

        public string AcStockUDGroup3Desc { get; set; }

        /// <summary>
        /// Height, width, length and weight are strings, paired by name with AcStockUOMIDDimension
        /// and AcStockUOMIDWeight.
        /// </summary>
        public string StockDimensionHeight { get; set; }

        public string StockDimensionWidth { get; set; }

        public string StockDimensionLength { get; set; }

        public string StockWeight { get; set; }

        public string AcStockUOMIDDimension { get; set; }

        public string AcStockUOMIDWeight { get; set; }

        public string AcAccountJobDesc { get; set; }

        public string AcAccountDepartmentDesc { get; set; }

        public string StockIsSerialNumber { get; set; }

        public string StockIsMeterReading { get; set; }

        public string AcTariffID { get; set; }

        public string DocumentYourReference { get; set; }

        /// <summary>
        /// The e-invoice classification, tax type and origin country each come as an ID and Desc
        /// pair that are stored separately.
        /// </summary>
        public string AcEInvoiceItemClassificationID { get; set; }

        public string AcEInvoiceItemClassificationDesc { get; set; }

        public string AcEInvoiceItemTaxTypeID { get; set; }

        public string AcEInvoiceItemTaxTypeDesc { get; set; }

        public string AcEInvoiceItemOriginCountryID { get; set; }

        public string AcEInvoiceItemOriginCountryDesc { get; set; }

        /// <summary>
        /// A string flag, unlike the decimal MatchQuantity.
        /// </summary>
        public string MatchIsActive { get; set; }

        public string MatchType { get; set; }

        public string MatchDocumentNo { get; set; }

        /// <summary>
        /// An int defaulting to 0, so a 0 here cannot be told apart from a value that was never
        /// set.
        /// </summary>
        public int MatchItemNo { get; set; }
    }

    /// <summary>
    /// Repeats seven fields of PartialImportDocument by name and type (ItemBalanceQuantity, ItemNo,
    /// AcCompanyID, AcStockID, AcStockUOMID, ItemQuantity, StockDescription1) and adds DocumentNo
    /// and TotalMatchQuantity.
    /// </summary>
    public class DocumentStockMatchInfo
    {
        public decimal ItemBalanceQuantity { get; set; }

        /// <summary>
        /// Stored, not computed. Nothing here derives it from ItemQuantity and ItemBalanceQuantity,
        /// so ItemQuantity 10 with ItemBalanceQuantity 4 does not force TotalMatchQuantity to 6.
        /// </summary>
        public decimal TotalMatchQuantity { get; set; }

        public string DocumentNo { get; set; }

        public int ItemNo { get; set; }

        public string AcCompanyID { get; set; }

        public string AcStockID { get; set; }

        public string AcStockUOMID { get; set; }

        public decimal ItemQuantity { get; set; }

        public string StockDescription1 { get; set; }
    }
    #endregion

    #region UDNewSalesModule

    /// <summary>
    /// Typed header: dates are DateTime and amounts are decimal. It also has audit fields
    /// (CreateBy, CreateDate, EditBy, EditDate, Stamp) and description fields stored beside the
    /// IDs.
    /// </summary>
    public class CustomerQuotationHeader
    {
        public int TotalDocAmount { get; set; }

        public decimal TotalFinalDocAmount { get; set; }

        public string DocumentNumber { get; set; }
        
        public string AcCustomerID { get; set; }

        public string AcLocationID { get; set; }

        /// <summary>
        /// DocumentDate and DeliveryDate are non-nullable, so an unset date reads as
        /// DateTime.MinValue; no rule here keeps DeliveryDate on or after DocumentDate.
        /// </summary>
        public DateTime DocumentDate { get; set; }

        public DateTime DeliveryDate { get; set; }

        public string AcTermID { get; set; }

        public string AcSalesmanID { get; set; }

        public decimal DocumentItemGrossTotal { get; set; }

        public decimal DocumentItemDiscountTotal { get; set; }

        public decimal DocumentItemTotalPrice { get; set; }

        public string DocumentDiscountType { get; set; }

        public decimal DocumentDiscountAmount { get; set; }

        public decimal DocumentNetAmount { get; set; }

        public decimal DocumentCentBalance { get; set; }

        public decimal DocumentFinalAmount { get; set; }

        public string AcCurrencyID { get; set; }

        /// <summary>
        /// Defaults to 0. The Local amounts below are stored separately, so nothing here keeps them
        /// consistent with this rate.
        /// </summary>
        public decimal CurrencyRate { get; set; }

        public decimal DocumentLocalItemTotalPrice { get; set; }

        public decimal DocumentLocalDiscountAmount { get; set; }

        public decimal DocumentLocalNetAmount { get; set; }

        public decimal DocumentLocalCentBalance { get; set; }

        public decimal DocumentLocalFinalAmount { get; set; }

        public string RefDocumentNo { get; set; }

        public string DocumentRemark { get; set; }

        public string ExtraRemark1 { get; set; }

        public string ExtraRemark2 { get; set; }

        public string ExtraRemark3 { get; set; }

        public string ExtraRemark4 { get; set; }

        public string DocumentNote { get; set; }

        public string IsCancel { get; set; }

        public string DocumentValidityTerm { get; set; }

        public string DocumentDeliveryTerm { get; set; }

        public string DocumentYourReference { get; set; }

        public string DocumentCC { get; set; }

        public string DocumentPaymentTerm { get; set; }

        public string ShipToRemark { get; set; }

        public string ShipToShipVia { get; set; }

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

        public string CreateBy { get; set; }

        public DateTime CreateDate { get; set; }

        public string EditBy { get; set; }

        public DateTime EditDate { get; set; }

        public int Stamp { get; set; }

        public string AcCompanyID { get; set; }

        /// <summary>
        /// A string flag like the other Is fields in this class, so its accepted values are not
        /// fixed by the type.
        /// </summary>
        public string IsEnableGST { get; set; }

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

        public string AcAccountDepartmentID { get; set; }

        public string AcAccountJobID { get; set; }

        /// <summary>
        /// AccountNoTrade, AccountNoDiscount and AccountNoTax have matching AccountDesc fields
        /// further down, stored separately from the numbers.
        /// </summary>
        public string AccountNoTrade { get; set; }

        public string AccountNoDiscount { get; set; }

        public string AccountNoTax { get; set; }

        public string AcCountryID { get; set; }

        public string IsRoundCent { get; set; }

        public string ExportDeclarationNumber { get; set; }

        public string AcCountryName { get; set; }

        public string AcCustomerName { get; set; }
        /// <summary>
        /// Stored beside AcTermID, not looked up from it, so the description and the ID can drift
        /// apart.
        /// </summary>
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
        /// IsOutstanding, IsEnableSLT and IsEnableSVT are strings like IsEnableGST and IsRoundCent,
        /// not bools.
        /// </summary>
        public string IsOutstanding { get; set; }

        public string IsEnableSLT { get; set; }

        public string IsEnableSVT { get; set; }

        public string SSTExemptionCertNumber { get; set; }

        /// <summary>
        /// AcShippingMethodID and AcShippingMethodDesc form one more ID and description pair, kept
        /// as two independent strings.
        /// </summary>
        public string AcShippingMethodID { get; set; }

        public string AcShippingMethodDesc { get; set; }


    }

    #endregion


}
