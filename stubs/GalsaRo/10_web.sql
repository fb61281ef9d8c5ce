-- Stands in for the tenant's ERP database (GalsaRo), for the web front end beyond 05_procedures.sql: the ERP's own
-- dashboard procedures (pfims*) in their plainest working form, computing from the tables of 01_tables.sql; the
-- purchase-order approval request tables the B2B request writes; and a few more rows so every web look-up has two or more.
-- Loaded after 00-04 by stubs/GalsaRo (GalsaRoLoader).
USE GalsaRoDemo;
GO
-- The B2B purchase-order request held for approval (columns are those of the request's row classes)
CREATE TABLE AcApprovalSupPurchaseOrderM (
    AcApprovalSupPurchaseOrderMID nvarchar(200) NULL,
    AcSupplierID nvarchar(200) NULL,
    AcLocationID nvarchar(200) NULL,
    DocumentDate datetime NULL,
    DeliveryDate datetime NULL,
    AcTermID nvarchar(200) NULL,
    AcCurrencyID nvarchar(200) NULL,
    CurrencyRate decimal(19,4) NULL,
    AcCompanyID nvarchar(200) NULL,
    AccountNoTrade nvarchar(200) NULL,
    AcAccountDepartmentID nvarchar(200) NULL,
    AcAccountJobID nvarchar(200) NULL,
    AccountNoDiscount nvarchar(200) NULL,
    AccountNoTax nvarchar(200) NULL,
    AcPurchaseGroupMID nvarchar(200) NULL,
    IsConsignmentINStockOnly nvarchar(200) NULL,
    SSTExemptionCertNumber nvarchar(200) NULL,
    IsEnableGST nvarchar(200) NULL,
    IsEnableSVT nvarchar(200) NULL,
    IsEnableSLT nvarchar(200) NULL,
    IsCancel nvarchar(200) NULL,
    DocumentItemGrossTotal decimal(19,4) NULL,
    DocumentItemDiscountTotal decimal(19,4) NULL,
    DocumentItemTaxTotal decimal(19,4) NULL,
    DocumentItemTotalPrice decimal(19,4) NULL,
    DocumentDiscountType nvarchar(200) NULL,
    DocumentDiscountAmount decimal(19,4) NULL,
    DocumentNetAmount decimal(19,4) NULL,
    DocumentCentBalance decimal(19,4) NULL,
    DocumentFinalAmount decimal(19,4) NULL,
    DocumentLocalItemTaxTotal decimal(19,4) NULL,
    DocumentLocalItemTotalPrice decimal(19,4) NULL,
    DocumentLocalDiscountAmount decimal(19,4) NULL,
    DocumentLocalNetAmount decimal(19,4) NULL,
    DocumentLocalCentBalance decimal(19,4) NULL,
    DocumentLocalFinalAmount decimal(19,4) NULL,
    DocumentItemGrossTotalWithGST decimal(19,4) NULL,
    DocumentItemGrossTotalWithoutGST decimal(19,4) NULL,
    DocumentItemDiscountAmountWithGST decimal(19,4) NULL,
    DocumentItemDiscountAmountWithoutGST decimal(19,4) NULL,
    DocumentItemTotalPriceWithGST decimal(19,4) NULL,
    DocumentItemTotalPriceWithoutGST decimal(19,4) NULL,
    DocumentItemGSTAmount decimal(19,4) NULL,
    DocumentItemLocalGSTAmount decimal(19,4) NULL,
    DocumentLocalItemGrossTotal decimal(19,4) NULL,
    DocumentLocalItemGrossTotalWithGST decimal(19,4) NULL,
    DocumentLocalItemGrossTotalWithoutGST decimal(19,4) NULL,
    DocumentLocalItemDiscountTotalWithGST decimal(19,4) NULL,
    DocumentLocalItemDiscountTotalWithoutGST decimal(19,4) NULL,
    DocumentNote nvarchar(200) NULL,
    DocumentRemark nvarchar(200) NULL,
    ExtraRemark1 nvarchar(200) NULL,
    ExtraRemark2 nvarchar(200) NULL,
    ExtraRemark3 nvarchar(200) NULL,
    ExtraRemark4 nvarchar(200) NULL,
    ImportDeclarationNumber nvarchar(200) NULL,
    RefDocumentNo nvarchar(200) NULL,
    ShipToAddress1 nvarchar(200) NULL,
    ShipToAddress2 nvarchar(200) NULL,
    ShipToAddress3 nvarchar(200) NULL,
    ShipToAddress4 nvarchar(200) NULL,
    ShipToAttention nvarchar(200) NULL,
    ShipToContact1 nvarchar(200) NULL,
    ShipToContact2 nvarchar(200) NULL,
    ShipToFax nvarchar(200) NULL,
    ShipToPhone1 nvarchar(200) NULL,
    ShipToPhone2 nvarchar(200) NULL,
    ShipToShipVia nvarchar(200) NULL,
    RequestDocumentItemGrossTotal decimal(19,4) NULL,
    RequestDocumentItemDiscountTotal decimal(19,4) NULL,
    RequestDocumentItemTaxTotal decimal(19,4) NULL,
    RequestDocumentItemTotalPrice decimal(19,4) NULL,
    RequestDocumentDiscountType nvarchar(200) NULL,
    RequestDocumentDiscountAmount decimal(19,4) NULL,
    RequestDocumentNetAmount decimal(19,4) NULL,
    RequestDocumentCentBalance decimal(19,4) NULL,
    RequestDocumentFinalAmount decimal(19,4) NULL,
    RequestDocumentLocalItemTaxTotal decimal(19,4) NULL,
    RequestDocumentLocalItemTotalPrice decimal(19,4) NULL,
    RequestDocumentLocalDiscountAmount decimal(19,4) NULL,
    RequestDocumentLocalNetAmount decimal(19,4) NULL,
    RequestDocumentLocalCentBalance decimal(19,4) NULL,
    RequestDocumentLocalFinalAmount decimal(19,4) NULL,
    RequestDocumentItemGrossTotalWithGST decimal(19,4) NULL,
    RequestDocumentItemGrossTotalWithoutGST decimal(19,4) NULL,
    RequestDocumentItemDiscountAmountWithGST decimal(19,4) NULL,
    RequestDocumentItemDiscountAmountWithoutGST decimal(19,4) NULL,
    RequestDocumentItemTotalPriceWithGST decimal(19,4) NULL,
    RequestDocumentItemTotalPriceWithoutGST decimal(19,4) NULL,
    RequestDocumentItemGSTAmount decimal(19,4) NULL,
    RequestDocumentItemLocalGSTAmount decimal(19,4) NULL,
    RequestDocumentLocalItemGrossTotal decimal(19,4) NULL,
    RequestDocumentLocalItemGrossTotalWithGST decimal(19,4) NULL,
    RequestDocumentLocalItemGrossTotalWithoutGST decimal(19,4) NULL,
    RequestDocumentLocalItemDiscountTotalWithGST decimal(19,4) NULL,
    RequestDocumentLocalItemDiscountTotalWithoutGST decimal(19,4) NULL,
    ApprovalStatus nvarchar(200) NULL,
    ApprovalAcUserID nvarchar(200) NULL,
    ApprovalAcUserName nvarchar(200) NULL,
    ApprovalRemark nvarchar(200) NULL,
    ApprovalDate datetime NULL,
    ApprovalDateTime datetime NULL,
    AcSupApprovalID nvarchar(200) NULL,
    AcShippingMethodID nvarchar(200) NULL,
    DocumentImportFileName nvarchar(200) NULL,
    DocumentApprovalStatus nvarchar(200) NULL,
    DocumentApprovalPerformedBy nvarchar(200) NULL,
    DocumentApprovalPerformedDate datetime NULL,
    DocumentApprovalRemark nvarchar(200) NULL,
    AcApprovalFlowID nvarchar(200) NULL,
    AcApprovalFlowTierID nvarchar(200) NULL,
    AcApprovalFlowTierLevelID nvarchar(200) NULL,
    ApprovalLevelRequired int NULL,
    ApprovalLevelCurrent int NULL,
    AcSupPurchaseOrderMID nvarchar(200) NULL,
    AcStockDepartmentID nvarchar(200) NULL,
    ApprovalRequestDate datetime NULL,
    CreateBy nvarchar(200) NULL,
    CreateDate datetime NULL,
    EditBy nvarchar(200) NULL,
    EditDate datetime NULL,
    Stamp int NULL
);
GO
CREATE TABLE AcApprovalSupPurchaseOrderD (
    AcApprovalSupPurchaseOrderDID nvarchar(200) NULL,
    AcApprovalSupPurchaseOrderMID nvarchar(200) NULL,
    ItemNo int NULL,
    ItemDisplaySeq decimal(19,4) NULL,
    AcCompanyID nvarchar(200) NULL,
    AcStockID nvarchar(200) NULL,
    AcStockUOMID nvarchar(200) NULL,
    StockUOMRate decimal(19,4) NULL,
    FOC decimal(19,4) NULL,
    AcTaxID nvarchar(200) NULL,
    AcTariffID nvarchar(200) NULL,
    StockBarcode nvarchar(200) NULL,
    ItemRemark1 nvarchar(200) NULL,
    ItemRemark2 nvarchar(200) NULL,
    ItemRemark3 nvarchar(200) NULL,
    ItemUnitPrice decimal(19,4) NULL,
    ItemQuantity decimal(19,4) NULL,
    ItemGrossTotal decimal(19,4) NULL,
    ItemDiscountType nvarchar(200) NULL,
    ItemDiscountAmount decimal(19,4) NULL,
    ItemTaxInput nvarchar(200) NULL,
    ItemTaxAmount decimal(19,4) NULL,
    ItemTotalPrice decimal(19,4) NULL,
    ItemCurrencyRate decimal(19,4) NULL,
    ItemLocalGrossTotal decimal(19,4) NULL,
    ItemLocalDiscountAmount decimal(19,4) NULL,
    ItemLocalTaxAmount decimal(19,4) NULL,
    ItemLocalTotalPrice decimal(19,4) NULL,
    MatchIsActive nvarchar(200) NULL,
    MatchType nvarchar(200) NULL,
    MatchDocumentNo nvarchar(200) NULL,
    MatchItemNo int NULL,
    SupplierSKU nvarchar(200) NULL,
    ItemIsGSTInclusive nvarchar(200) NULL,
    ItemIsCapitalGoods nvarchar(200) NULL,
    ItemGSTPercent decimal(19,4) NULL,
    ItemUnitPriceInput decimal(19,4) NULL,
    ItemUnitPriceWithGST decimal(19,4) NULL,
    ItemUnitPriceWithoutGST decimal(19,4) NULL,
    ItemGrossTotalWithGST decimal(19,4) NULL,
    ItemGrossTotalWithoutGST decimal(19,4) NULL,
    ItemDiscountAmountWithGST decimal(19,4) NULL,
    ItemDiscountAmountWithoutGST decimal(19,4) NULL,
    ItemTotalPriceWithGST decimal(19,4) NULL,
    ItemTotalPriceWithoutGST decimal(19,4) NULL,
    ItemGSTAmount decimal(19,4) NULL,
    ItemLocalGSTAmount decimal(19,4) NULL,
    ItemLocalGrossTotalWithGST decimal(19,4) NULL,
    ItemLocalGrossTotalWithoutGST decimal(19,4) NULL,
    ItemLocalDiscountAmountWithGST decimal(19,4) NULL,
    ItemLocalDiscountAmountWithoutGST decimal(19,4) NULL,
    ItemLocalTotalPriceWithGST decimal(19,4) NULL,
    ItemLocalTotalPriceWithoutGST decimal(19,4) NULL,
    AccountNoItem nvarchar(200) NULL,
    AccountNoGST nvarchar(200) NULL,
    AcAccountDepartmentID nvarchar(200) NULL,
    AcAccountJobID nvarchar(200) NULL,
    RequestItemUnitPrice decimal(19,4) NULL,
    RequestItemQuantity decimal(19,4) NULL,
    RequestItemGrossTotal decimal(19,4) NULL,
    RequestItemDiscountType nvarchar(200) NULL,
    RequestItemDiscountAmount decimal(19,4) NULL,
    RequestItemTaxInput nvarchar(200) NULL,
    RequestItemTaxAmount decimal(19,4) NULL,
    RequestItemTotalPrice decimal(19,4) NULL,
    RequestItemLocalGrossTotal decimal(19,4) NULL,
    RequestItemLocalDiscountAmount decimal(19,4) NULL,
    RequestItemLocalTaxAmount decimal(19,4) NULL,
    RequestItemLocalTotalPrice decimal(19,4) NULL,
    RequestItemIsGSTInclusive nvarchar(200) NULL,
    RequestItemGSTPercent decimal(19,4) NULL,
    RequestItemUnitPriceInput decimal(19,4) NULL,
    RequestItemUnitPriceWithGST decimal(19,4) NULL,
    RequestItemUnitPriceWithoutGST decimal(19,4) NULL,
    RequestItemGrossTotalWithGST decimal(19,4) NULL,
    RequestItemGrossTotalWithoutGST decimal(19,4) NULL,
    RequestItemDiscountAmountWithGST decimal(19,4) NULL,
    RequestItemDiscountAmountWithoutGST decimal(19,4) NULL,
    RequestItemTotalPriceWithGST decimal(19,4) NULL,
    RequestItemTotalPriceWithoutGST decimal(19,4) NULL,
    RequestItemGSTAmount decimal(19,4) NULL,
    RequestItemLocalGSTAmount decimal(19,4) NULL,
    RequestItemLocalGrossTotalWithGST decimal(19,4) NULL,
    RequestItemLocalGrossTotalWithoutGST decimal(19,4) NULL,
    RequestItemLocalDiscountAmountWithGST decimal(19,4) NULL,
    RequestItemLocalDiscountAmountWithoutGST decimal(19,4) NULL,
    RequestItemLocalTotalPriceWithGST decimal(19,4) NULL,
    RequestItemLocalTotalPriceWithoutGST decimal(19,4) NULL,
    ItemApprovalStatus nvarchar(200) NULL,
    ItemApprovalPerformedBy nvarchar(200) NULL,
    ItemApprovalPerformedDate datetime NULL,
    ItemApprovalRemark nvarchar(200) NULL,
    Stamp int NULL,
    AcLocationID nvarchar(200) NULL,
    AcStockDepartmentID nvarchar(200) NULL,
    AcRootStockDepartmentID nvarchar(200) NULL,
    CreateBy nvarchar(200) NULL,
    CreateDate datetime NULL,
    EditBy nvarchar(200) NULL,
    EditDate datetime NULL
);
GO
-- More rows for the web look-ups, and invoices / a credit note for the dashboard, aging and import picker
INSERT INTO AcCusUDGroup (AcCusUDGroupID, AcCusUDGroupDesc) VALUES ('VIP', 'Key accounts');
INSERT INTO AcCusStatementWhatsAppGroupM (AcCusStatementWhatsAppGroupMID, AcCusStatementWhatsAppGroupMDesc) VALUES ('WA2', 'Overdue reminders');
INSERT INTO AcEmailGroupCusStatementM (AcEmailGroupCusStatementMID, AcEmailGroupCusStatementMDesc) VALUES ('EM2', 'Overdue reminders');
INSERT INTO AcCompanyEmailSetting (AcCompanyEmailSettingID, AcCompanyEmailSettingDesc, AcCompanyID, CompanyEmailAddress, CompanyEmailName, OutgoingMailServerSMTP,
    OutgoingMailServerPort, MailServerTimeout, IsEnableAuthentication, LoginUserName, LoginPassword, IsRememberPassword, IsEnableSSL, IsActive)
VALUES ('EMAIL02', 'Accounts mail', 'HQ', 'accounts@demo.example', 'Demo Trading Accounts', '127.0.0.1', 2525, 30, 'N', '', '', 'N', 'N', 'Y');
INSERT INTO AcCusInvoiceM (AcCusInvoiceMID, AcCompanyID, AcCustomerID, DocumentDate, AcLocationID, AcSalesmanID, AcTermID, AcCurrencyID, CurrencyRate,
    DocumentItemGSTAmount, DocumentFinalAmount, DocumentLocalFinalAmount, IsCancel, CreateBy, CreateDate, Stamp) VALUES
    ('IV-0001', 'HQ', 'C0001', '2026-11-20', 'HQ-01', 'S001', '30 DAYS', 'MYR', 1, 0, 1200.00, 1200.00, 'N', 'ADMIN', '2026-11-20', 0),
    ('IV-0002', 'HQ', 'C0002', '2026-12-06', 'HQ-02', 'S002', 'C.O.D.', 'MYR', 1, 30.00, 330.00, 330.00, 'N', 'ADMIN', '2026-12-06', 0);
INSERT INTO AcCusInvoiceD (AcCusInvoiceDID, AcCusInvoiceMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, AcStockUOMID, StockBarcode, StockDescription1,
    ItemQuantity, ItemUnitPrice, ItemTotalPrice, AcTaxID, CreateBy, CreateDate, Stamp) VALUES
    ('IV-0001-1', 'IV-0001', 1, 1, 'HQ', 'ITEM001', 'CTN', '9550000000028', 'Mineral water 1.5L x12', 60, 20.00, 1200.00, 'ES', 'ADMIN', '2026-11-20', 0),
    ('IV-0002-1', 'IV-0002', 1, 1, 'HQ', 'ITEM003', 'PACK', '9550000000066', 'Cream crackers 400g x6', 12, 25.00, 300.00, 'SR', 'ADMIN', '2026-12-06', 0);
INSERT INTO AcCusCreditNoteM (AcCusCreditNoteMID, AcCompanyID, AcCustomerID, DocumentDate, AcLocationID, AcSalesmanID, AcTermID, AcCurrencyID, CurrencyRate,
    DocumentFinalAmount, DocumentLocalFinalAmount, IsCancel, CreateBy, CreateDate) VALUES
    ('CN-0001', 'HQ', 'C0001', '2026-12-07', 'HQ-01', 'S001', '30 DAYS', 'MYR', 1, 40.00, 40.00, 'N', 'ADMIN', '2026-12-07');
INSERT INTO AcCusCreditNoteD (AcCusCreditNoteDID, AcCusCreditNoteMID, ItemNo, AcStockID, AcStockUOMID, ItemQuantity, ItemUnitPrice, ItemTotalPrice, MatchType, MatchDocumentNo, MatchItemNo) VALUES
    ('CN-0001-1', 'CN-0001', 1, 'ITEM001', 'CTN', 2, 20.00, 40.00, 'AcCusInvoice', 'IV-0001', 1);
INSERT INTO AcCusStatementM (AcCustomerID, DocumentType, DocumentNo, LocalBalanceAmount, DocumentDate, LocalAmount) VALUES
    ('C0002', 'Customer Invoice', 'IV-0002', 330, '2026-12-06', 330), ('C0001', 'Customer Credit Note', 'CN-0001', -40, '2026-12-07', -40);
INSERT INTO AcCusStatementD (DocumentNo, AcCustomerID, AcLocationID, AcCurrencyID, AcCompanyID, DocumentDate, DocumentType, AmountBalance) VALUES
    ('IV-0002', 'C0002', 'HQ-02', 'MYR', 'HQ', '2026-12-06', 'Customer Invoice', 330), ('CN-0001', 'C0001', 'HQ-01', 'MYR', 'HQ', '2026-12-07', 'Customer Credit Note', -40);
GO
-- Customer aging, one row per customer: the balance of its statement documents up to the as-at date
CREATE OR ALTER PROCEDURE pfims71840CusAgingSummaryListing @CustomerFilter nvarchar(max), @CustomerIsFiltered nvarchar(1), @SalesmanFilter nvarchar(max), @SalesmanIsFiltered nvarchar(1), @AreaFilter nvarchar(max), @AreaIsFiltered nvarchar(1), @AccountFilter nvarchar(max), @AccountIsFiltered nvarchar(1), @CurrencyFilter nvarchar(max), @CurrencyIsFiltered nvarchar(1), @AsAtDate datetime, @AcCompanyID nvarchar(50), @IsAgedWithTerm nvarchar(1),
    @AgingOption int, @AgingType int, @AgeDay01 int, @AgeDay02 int, @AgeDay03 int, @AgeDay04 int, @AgeDay05 int, @AgeDay06 int, @AgeDay07 int, @AgeDay08 int, @AgeDay09 int, @AgeDay10 int, @AgeDay11 int, @GroupingOption int, @IsSuppressZero nvarchar(1), @IsShowDetail nvarchar(1)
AS
SELECT C.AcCustomerName, S.AcCurrencyID, S.AcCompanyID, SUM(S.AmountBalance) AS BalanceAmount
FROM AcCusStatementD S
JOIN AcCustomer C ON C.AcCustomerID = S.AcCustomerID
WHERE S.AcCompanyID = @AcCompanyID AND S.DocumentDate <= @AsAtDate
GROUP BY C.AcCustomerName, S.AcCurrencyID, S.AcCompanyID
HAVING @IsSuppressZero <> 'Y' OR SUM(S.AmountBalance) <> 0
ORDER BY C.AcCustomerName;
GO
-- Customer aging, one row per statement document up to the as-at date but credit notes (the aging summary reads those itself)
CREATE OR ALTER PROCEDURE pfims71780CusAgingListing @CustomerFilter nvarchar(max), @CustomerIsFiltered nvarchar(1), @SalesmanFilter nvarchar(max), @SalesmanIsFiltered nvarchar(1), @AreaFilter nvarchar(max), @AreaIsFiltered nvarchar(1), @AccountFilter nvarchar(max), @AccountIsFiltered nvarchar(1), @CurrencyFilter nvarchar(max), @CurrencyIsFiltered nvarchar(1), @AsAtDate datetime, @AcCompanyID nvarchar(50), @IsAgedWithTerm nvarchar(1), @WithPDC nvarchar(1), @WithPDCAmount nvarchar(1),
    @AgingOption int, @AgingType int, @AgeDay01 int, @AgeDay02 int, @AgeDay03 int, @AgeDay04 int, @AgeDay05 int, @AgeDay06 int, @AgeDay07 int, @AgeDay08 int, @AgeDay09 int, @AgeDay10 int, @AgeDay11 int, @GroupingOption int, @IsSuppressZero nvarchar(1), @IsShowDetail nvarchar(1)
AS
SELECT C.AcCustomerName, S.AcCurrencyID, S.AcCompanyID, S.DocumentDate, S.DocumentType, S.DocumentNo AS DocumentNumber, S.AmountBalance AS BalanceAmount
FROM AcCusStatementD S
JOIN AcCustomer C ON C.AcCustomerID = S.AcCustomerID
WHERE S.AcCompanyID = @AcCompanyID AND S.DocumentDate <= @AsAtDate AND (@IsSuppressZero <> 'Y' OR S.AmountBalance <> 0)
    AND S.DocumentType <> 'Customer Credit Note'
ORDER BY C.AcCustomerName, S.DocumentDate;
GO
-- Invoiced sales by month before tax, between the two dates
CREATE OR ALTER PROCEDURE pfims50680SalesDashboardBy12Months @dateFrom datetime, @dateTo datetime
AS
SELECT DATEFROMPARTS(YEAR(DocumentDate), MONTH(DocumentDate), 1) AS DocumentDate, SUM(DocumentFinalAmount - ISNULL(DocumentItemGSTAmount, 0)) AS SalesBeforeGST
FROM AcCusInvoiceM
WHERE DocumentDate BETWEEN @dateFrom AND @dateTo AND ISNULL(IsCancel, 'N') <> 'Y'
GROUP BY DATEFROMPARTS(YEAR(DocumentDate), MONTH(DocumentDate), 1)
ORDER BY 1;
GO
-- Invoiced sales by quarter (DocumentDate = the quarter's first day) before tax, between the two dates
CREATE OR ALTER PROCEDURE pfims50680SalesDashboardByYearlyQuarter @dateFrom datetime, @dateTo datetime
AS
SELECT DATEFROMPARTS(YEAR(DocumentDate), (DATEPART(quarter, DocumentDate) - 1) * 3 + 1, 1) AS DocumentDate, SUM(DocumentFinalAmount - ISNULL(DocumentItemGSTAmount, 0)) AS SalesBeforeGST
FROM AcCusInvoiceM
WHERE DocumentDate BETWEEN @dateFrom AND @dateTo AND ISNULL(IsCancel, 'N') <> 'Y'
GROUP BY DATEFROMPARTS(YEAR(DocumentDate), (DATEPART(quarter, DocumentDate) - 1) * 3 + 1, 1)
ORDER BY 1;
GO
-- Invoiced sales by day of the week (DocumentType = the day's name) before tax, between the two dates
CREATE OR ALTER PROCEDURE pfims50680SalesDashboardByDayOfWeek @dateFrom datetime, @dateTo datetime
AS
SELECT DATENAME(weekday, DocumentDate) AS DocumentType, SUM(DocumentFinalAmount - ISNULL(DocumentItemGSTAmount, 0)) AS SalesBeforeGST
FROM AcCusInvoiceM
WHERE DocumentDate BETWEEN @dateFrom AND @dateTo AND ISNULL(IsCancel, 'N') <> 'Y'
GROUP BY DATEPART(weekday, DocumentDate), DATENAME(weekday, DocumentDate)
ORDER BY DATEPART(weekday, DocumentDate);
GO
-- Invoiced sales before tax between the two dates, in one row
CREATE OR ALTER PROCEDURE pfims50680SalesDashboardByDateRangeSummary @dateFrom datetime, @dateTo datetime
AS
SELECT ISNULL(SUM(DocumentFinalAmount - ISNULL(DocumentItemGSTAmount, 0)), 0) AS SalesBeforeGST
FROM AcCusInvoiceM
WHERE DocumentDate BETWEEN @dateFrom AND @dateTo AND ISNULL(IsCancel, 'N') <> 'Y';
GO