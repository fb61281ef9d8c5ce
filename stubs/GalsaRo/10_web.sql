-- Stands in for the tenant's ERP database (GalsaRo): the ERP's own procedures (pf*) that the web front end and the
-- B2B purchase-order request call, in their plainest working form, computing from the tables of 01_tables.sql; the
-- purchase-order approval request tables; and a few more rows so every web look-up has two or more.
-- Loaded after 00-04 by stubs/GalsaRo (GalsaRoLoader).
USE GalsaRoDemo;
GO
-- Credit term in days, which pfGetCustomerExceedCreditTermCount ages the customer's documents by
ALTER TABLE AcTerm ADD TermDays int NULL;
GO
ALTER TABLE AcCusShipToAddress ADD CreateBy nvarchar(50) NULL;
ALTER TABLE AcCusShipToAddress ADD CreateDate datetime NULL;
ALTER TABLE AcCusShipToAddress ADD EditBy nvarchar(50) NULL;
ALTER TABLE AcCusShipToAddress ADD EditDate datetime NULL;
GO
UPDATE AcTerm SET TermDays = CASE AcTermID WHEN '30 DAYS' THEN 30 ELSE 0 END;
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
-- The company's system settings with its currency and registration numbers
CREATE OR ALTER PROCEDURE pfGetCompanySystemSetting @CompanyID nvarchar(50)
AS
SELECT S.*, C.AcCurrencyID, C.RegistrationNo, C.TaxGstRegistrationNo, C.TaxSVTRegistrationNo, C.TaxSLTRegistrationNo, CR.CurrencyRate
FROM AcCompanySystemSetting S
JOIN AcCompany C ON C.AcCompanyID = S.AcCompanyID
LEFT JOIN AcCurrency CR ON CR.AcCurrencyID = C.AcCurrencyID
WHERE S.AcCompanyID = @CompanyID;
GO
-- The numbering series of a document type in a company; the default one is Selected, with its next number
CREATE OR ALTER PROCEDURE pfGetSystemDocument @AcDocumentDID nvarchar(50), @AcCompanyID nvarchar(50), @AcUserID nvarchar(50)
AS
SELECT AcDocumentAsID, Prefix, CAST(ISNULL(LastNumber, 0) AS nvarchar(20)) AS LastNumber, CAST(Digit AS nvarchar(20)) AS Digit, AcDocumentAsDesc,
       ISNULL(YearMonthFormat, '') AS YearMonthFormat, ISNULL(EnableRunningNumberByYearMonth, 'N') AS EnableRunningNumberByYearMonth,
       ISNULL(IsDefault, 'N') AS Selected,
       Prefix + RIGHT(REPLICATE('0', Digit) + CAST(ISNULL(LastNumber, 0) + 1 AS nvarchar(20)), Digit) AS NextPossibleNumber,
       RIGHT(REPLICATE('0', Digit) + CAST(ISNULL(LastNumber, 0) + 1 AS nvarchar(20)), Digit) AS NextPossibleNumberOnly
FROM AcDocumentAs
WHERE AcDocumentDID = @AcDocumentDID AND AcCompanyID = @AcCompanyID;
GO
-- Per year, the next number of each month of a series numbered by year and month
CREATE OR ALTER PROCEDURE pfGetSystemDocumentYearMonth @AcDocumentAsID nvarchar(50)
AS
SELECT Y.AcDocumentAsID + '-' + CAST(Y.YearID AS nvarchar(4)) AS AcDocumentYearMonthID, Y.AcDocumentAsID, Y.YearID, CAST(A.Digit AS nvarchar(20)) AS Digit,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M01 + 1 AS nvarchar(20)), A.Digit) AS M01NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M02 + 1 AS nvarchar(20)), A.Digit) AS M02NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M03 + 1 AS nvarchar(20)), A.Digit) AS M03NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M04 + 1 AS nvarchar(20)), A.Digit) AS M04NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M05 + 1 AS nvarchar(20)), A.Digit) AS M05NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M06 + 1 AS nvarchar(20)), A.Digit) AS M06NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M07 + 1 AS nvarchar(20)), A.Digit) AS M07NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M08 + 1 AS nvarchar(20)), A.Digit) AS M08NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M09 + 1 AS nvarchar(20)), A.Digit) AS M09NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M10 + 1 AS nvarchar(20)), A.Digit) AS M10NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M11 + 1 AS nvarchar(20)), A.Digit) AS M11NextPossibleNumberOnly,
       RIGHT(REPLICATE('0', A.Digit) + CAST(Y.M12 + 1 AS nvarchar(20)), A.Digit) AS M12NextPossibleNumberOnly
FROM (SELECT AcDocumentAsID, YearMonthID / 100 AS YearID,
             SUM(CASE WHEN YearMonthID % 100 = 1 THEN LastNumber ELSE 0 END) AS M01, SUM(CASE WHEN YearMonthID % 100 = 2 THEN LastNumber ELSE 0 END) AS M02,
             SUM(CASE WHEN YearMonthID % 100 = 3 THEN LastNumber ELSE 0 END) AS M03, SUM(CASE WHEN YearMonthID % 100 = 4 THEN LastNumber ELSE 0 END) AS M04,
             SUM(CASE WHEN YearMonthID % 100 = 5 THEN LastNumber ELSE 0 END) AS M05, SUM(CASE WHEN YearMonthID % 100 = 6 THEN LastNumber ELSE 0 END) AS M06,
             SUM(CASE WHEN YearMonthID % 100 = 7 THEN LastNumber ELSE 0 END) AS M07, SUM(CASE WHEN YearMonthID % 100 = 8 THEN LastNumber ELSE 0 END) AS M08,
             SUM(CASE WHEN YearMonthID % 100 = 9 THEN LastNumber ELSE 0 END) AS M09, SUM(CASE WHEN YearMonthID % 100 = 10 THEN LastNumber ELSE 0 END) AS M10,
             SUM(CASE WHEN YearMonthID % 100 = 11 THEN LastNumber ELSE 0 END) AS M11, SUM(CASE WHEN YearMonthID % 100 = 12 THEN LastNumber ELSE 0 END) AS M12
      FROM AcDocumentYearMonth WHERE AcDocumentAsID = @AcDocumentAsID GROUP BY AcDocumentAsID, YearMonthID / 100) Y
JOIN AcDocumentAs A ON A.AcDocumentAsID = Y.AcDocumentAsID;
GO
-- How many of the customer's documents still owe a balance past the customer's credit term
CREATE OR ALTER PROCEDURE pfGetCustomerExceedCreditTermCount @CustomerID nvarchar(50), @IsExcludeDocumentNo nvarchar(1), @ExcludeDocumentType nvarchar(200), @ExcludeDocumentNo nvarchar(50)
AS
SELECT COUNT(*)
FROM AcCusStatementM S
JOIN AcCustomer C ON C.AcCustomerID = S.AcCustomerID
LEFT JOIN AcTerm T ON T.AcTermID = C.AcTermID
WHERE S.AcCustomerID = @CustomerID AND S.LocalBalanceAmount > 0
  AND DATEADD(day, ISNULL(T.TermDays, 0), S.DocumentDate) < GETDATE()
  AND NOT (@IsExcludeDocumentNo = 'Y' AND S.DocumentType = @ExcludeDocumentType AND S.DocumentNo = @ExcludeDocumentNo);
GO
-- The GL account of a tax in a company
CREATE OR ALTER PROCEDURE pfGetTaxGLInfoByCompany @AcCompanyID nvarchar(50), @AcTaxID nvarchar(50)
AS
SELECT T.AccountNo, A.AccountDesc
FROM AcCompanyTaxAs T
LEFT JOIN AcAccountChart A ON A.AccountNo = T.AccountNo
WHERE T.AcCompanyID = @AcCompanyID AND T.AcTaxID = @AcTaxID;
GO
-- Location control applies to the document screens of the menu when the company has it on
CREATE OR ALTER PROCEDURE pfGetLocationControl_IsEnabled @AcObjectID nvarchar(50), @AcCompanyID nvarchar(50)
AS
SELECT CASE WHEN EXISTS (SELECT 1 FROM AcModuleD WHERE AcObjectID = @AcObjectID)
             AND EXISTS (SELECT 1 FROM AcCompanySystemSetting WHERE AcCompanyID = @AcCompanyID AND EnableLocationControl = 'Y')
            THEN 'Y' ELSE 'N' END;
GO
-- The company's locations the user may reach, as a quoted, comma-separated list ('HQ-01','HQ-02')
CREATE OR ALTER PROCEDURE pfGetUserLocationAccessibleReportFilter @AcUserID nvarchar(50), @AcCompanyID nvarchar(50)
AS
SELECT STRING_AGG('''' + L.AcLocationID + '''', ',')
FROM AcLocation L
WHERE L.AcCompanyID = @AcCompanyID
  AND (EXISTS (SELECT 1 FROM AcUserDefaultLocation D WHERE D.AcUserID = @AcUserID AND (D.IsEnableAccessAllLocation = 'Y' OR D.AcLocationID = L.AcLocationID))
       OR EXISTS (SELECT 1 FROM AcUserLocationAs A WHERE A.AcUserID = @AcUserID AND A.AcLocationID = L.AcLocationID AND A.IsAllow = 'Y'));
GO
-- Adds a customer's ship-to address, or updates it when its ID is already there
CREATE OR ALTER PROCEDURE pfSyncIMSAcCusShipToAddressAddNewUpdateExists @ID nvarchar(50), @CustomerID nvarchar(50), @ItemDisplaySeq int,
    @Address1 nvarchar(200), @Address2 nvarchar(200), @Address3 nvarchar(200), @Address4 nvarchar(200), @Phone1 nvarchar(200), @Phone2 nvarchar(200),
    @Fax nvarchar(200), @Contact1 nvarchar(200), @Contact2 nvarchar(200), @Attention nvarchar(200), @CreateBy nvarchar(50), @CreateDate datetime,
    @EditBy nvarchar(50), @EditDate datetime, @Stamp int
AS
IF EXISTS (SELECT 1 FROM AcCusShipToAddress WHERE AcCusShipToAddressID = @ID)
    UPDATE AcCusShipToAddress SET AcCustomerID = @CustomerID, ItemDisplaySeq = @ItemDisplaySeq, ShipToAddress1 = @Address1, ShipToAddress2 = @Address2,
        ShipToAddress3 = @Address3, ShipToAddress4 = @Address4, ShipToPhone1 = @Phone1, ShipToPhone2 = @Phone2, ShipToFax = @Fax, ShipToContact1 = @Contact1,
        ShipToContact2 = @Contact2, ShipToAttention = @Attention, EditBy = @EditBy, EditDate = @EditDate, Stamp = @Stamp
    WHERE AcCusShipToAddressID = @ID;
ELSE
    INSERT INTO AcCusShipToAddress (AcCusShipToAddressID, AcCustomerID, ItemDisplaySeq, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4,
        ShipToPhone1, ShipToPhone2, ShipToFax, ShipToContact1, ShipToContact2, ShipToAttention, CreateBy, CreateDate, EditBy, EditDate, Stamp)
    VALUES (@ID, @CustomerID, @ItemDisplaySeq, @Address1, @Address2, @Address3, @Address4, @Phone1, @Phone2, @Fax, @Contact1, @Contact2, @Attention,
        @CreateBy, @CreateDate, @EditBy, @EditDate, @Stamp);
GO
-- The customer's open Quotation documents (a line still has a balance) for the import picker
CREATE OR ALTER PROCEDURE pfPopAcCusQuotationM @AcCustomerID nvarchar(50), @AccessibleLocationFilter nvarchar(max), @AccessibleLocationIsFiltered nvarchar(1), @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50)
AS
SELECT 'N' AS Selected, M.AcCusQuotationMID, M.AcCustomerID, M.AcLocationID, CONVERT(nvarchar(10), M.DocumentDate, 120) AS DocumentDate,
       CONVERT(nvarchar(10), M.DeliveryDate, 120) AS DeliveryDate, M.AcTermID, M.AcSalesmanID,
       CAST(M.DocumentFinalAmount AS nvarchar(40)) AS DocumentFinalAmount, CAST(M.DocumentLocalFinalAmount AS nvarchar(40)) AS DocumentLocalFinalAmount,
       M.AcCurrencyID, M.CurrencyRate, M.RefDocumentNo, M.DocumentRemark, M.IsCancel, C.AcCustomerName, T.AcTermDesc, S.AcSalesmanName, L.AcLocationDesc,
       M.AcCompanyID, CO.AcCompanyName
FROM AcCusQuotationM M
JOIN AcCustomer C ON C.AcCustomerID = M.AcCustomerID
LEFT JOIN AcTerm T ON T.AcTermID = M.AcTermID
LEFT JOIN AcSalesman S ON S.AcSalesmanID = M.AcSalesmanID
LEFT JOIN AcLocation L ON L.AcLocationID = M.AcLocationID
LEFT JOIN AcCompany CO ON CO.AcCompanyID = M.AcCompanyID
WHERE M.AcCustomerID = @AcCustomerID AND M.AcCompanyID = @AcCompanyID AND M.AcCurrencyID = @AcCurrencyID AND ISNULL(M.IsCancel, 'N') <> 'Y'
  AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + M.AcLocationID + '''', @AccessibleLocationFilter) > 0)
  AND EXISTS (SELECT 1 FROM AcCusQuotationD D WHERE D.AcCusQuotationMID = M.AcCusQuotationMID AND D.ItemQuantity > ISNULL((SELECT SUM(X.ItemQuantity) FROM AcCusSalesOrderD X WHERE X.MatchType = 'AcCusQuotation' AND X.MatchDocumentNo = D.AcCusQuotationMID AND X.MatchItemNo = D.ItemNo), 0) + ISNULL((SELECT SUM(X.ItemQuantity) FROM AcCusInvoiceD X WHERE X.MatchType = 'AcCusQuotation' AND X.MatchDocumentNo = D.AcCusQuotationMID AND X.MatchItemNo = D.ItemNo), 0))
ORDER BY M.DocumentDate, M.AcCusQuotationMID;
GO
-- The lines of those documents with their balance (ordered less already matched by later documents)
CREATE OR ALTER PROCEDURE pfPopAcCusQuotationD @AcCustomerID nvarchar(50), @AccessibleLocationFilter nvarchar(max), @AccessibleLocationIsFiltered nvarchar(1), @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50)
AS
SELECT 'N' AS Selected, D.Balance AS MatchQuantity, D.Balance AS ItemBalanceQuantity, D.AcCusQuotationDID, D.AcCusQuotationMID, D.ItemNo,
       CAST(D.ItemDisplaySeq AS nvarchar(20)) AS ItemDisplaySeq, D.AcCompanyID, D.AcStockID, D.AcStockUOMID, D.ItemUnitPrice, D.ItemQuantity,
       D.ItemTotalPrice, D.AcTaxID, D.StockDescription1, D.StockBarcode, CAST(SC.StockUOMRate AS nvarchar(40)) AS StockUOMRate,
       'Y' AS MatchIsActive, 'AcCusQuotation' AS MatchType, D.AcCusQuotationMID AS MatchDocumentNo, D.ItemNo AS MatchItemNo
FROM (SELECT D.*, D.ItemQuantity - (ISNULL((SELECT SUM(X.ItemQuantity) FROM AcCusSalesOrderD X WHERE X.MatchType = 'AcCusQuotation' AND X.MatchDocumentNo = D.AcCusQuotationMID AND X.MatchItemNo = D.ItemNo), 0) + ISNULL((SELECT SUM(X.ItemQuantity) FROM AcCusInvoiceD X WHERE X.MatchType = 'AcCusQuotation' AND X.MatchDocumentNo = D.AcCusQuotationMID AND X.MatchItemNo = D.ItemNo), 0)) AS Balance FROM AcCusQuotationD D) D
JOIN AcCusQuotationM M ON M.AcCusQuotationMID = D.AcCusQuotationMID
LEFT JOIN AcStockCompany SC ON SC.AcStockID = D.AcStockID AND SC.AcStockUOMID = D.AcStockUOMID AND SC.AcCompanyID = D.AcCompanyID
WHERE M.AcCustomerID = @AcCustomerID AND M.AcCompanyID = @AcCompanyID AND M.AcCurrencyID = @AcCurrencyID AND ISNULL(M.IsCancel, 'N') <> 'Y'
  AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + M.AcLocationID + '''', @AccessibleLocationFilter) > 0)
  AND D.Balance > 0
ORDER BY D.AcCusQuotationMID, D.ItemNo;
GO
-- The customer's open SalesOrder documents (a line still has a balance) for the import picker
CREATE OR ALTER PROCEDURE pfPopAcCusSalesOrderM @AcCustomerID nvarchar(50), @AccessibleLocationFilter nvarchar(max), @AccessibleLocationIsFiltered nvarchar(1), @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50), @IsFilterCurrency nvarchar(1)
AS
SELECT 'N' AS Selected, M.AcCusSalesOrderMID, M.AcCustomerID, M.AcLocationID, CONVERT(nvarchar(10), M.DocumentDate, 120) AS DocumentDate,
       CONVERT(nvarchar(10), M.DeliveryDate, 120) AS DeliveryDate, M.AcTermID, M.AcSalesmanID,
       CAST(M.DocumentFinalAmount AS nvarchar(40)) AS DocumentFinalAmount, CAST(M.DocumentLocalFinalAmount AS nvarchar(40)) AS DocumentLocalFinalAmount,
       M.AcCurrencyID, M.CurrencyRate, M.RefDocumentNo, M.DocumentRemark, M.IsCancel, C.AcCustomerName, T.AcTermDesc, S.AcSalesmanName, L.AcLocationDesc,
       M.AcCompanyID, CO.AcCompanyName
FROM AcCusSalesOrderM M
JOIN AcCustomer C ON C.AcCustomerID = M.AcCustomerID
LEFT JOIN AcTerm T ON T.AcTermID = M.AcTermID
LEFT JOIN AcSalesman S ON S.AcSalesmanID = M.AcSalesmanID
LEFT JOIN AcLocation L ON L.AcLocationID = M.AcLocationID
LEFT JOIN AcCompany CO ON CO.AcCompanyID = M.AcCompanyID
WHERE M.AcCustomerID = @AcCustomerID AND M.AcCompanyID = @AcCompanyID AND (@IsFilterCurrency <> 'Y' OR M.AcCurrencyID = @AcCurrencyID) AND ISNULL(M.IsCancel, 'N') <> 'Y'
  AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + M.AcLocationID + '''', @AccessibleLocationFilter) > 0)
  AND EXISTS (SELECT 1 FROM AcCusSalesOrderD D WHERE D.AcCusSalesOrderMID = M.AcCusSalesOrderMID AND D.ItemQuantity > ISNULL((SELECT SUM(X.ItemQuantity) FROM AcCusDeliveryOrderD X WHERE X.MatchType = 'AcCusSalesOrder' AND X.MatchDocumentNo = D.AcCusSalesOrderMID AND X.MatchItemNo = D.ItemNo), 0) + ISNULL((SELECT SUM(X.ItemQuantity) FROM AcCusInvoiceD X WHERE X.MatchType = 'AcCusSalesOrder' AND X.MatchDocumentNo = D.AcCusSalesOrderMID AND X.MatchItemNo = D.ItemNo), 0))
ORDER BY M.DocumentDate, M.AcCusSalesOrderMID;
GO
-- The lines of those documents with their balance (ordered less already matched by later documents)
CREATE OR ALTER PROCEDURE pfPopAcCusSalesOrderD @AcCustomerID nvarchar(50), @AcPurchaseGroupMID nvarchar(50), @IsFilteredPurchaseGroup nvarchar(1), @AcUserID nvarchar(50), @AccessibleLocationFilter nvarchar(max), @AccessibleLocationIsFiltered nvarchar(1), @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50), @IsFilterCurrency nvarchar(1)
AS
SELECT 'N' AS Selected, D.Balance AS MatchQuantity, D.Balance AS ItemBalanceQuantity, D.AcCusSalesOrderDID, D.AcCusSalesOrderMID, D.ItemNo,
       CAST(D.ItemDisplaySeq AS nvarchar(20)) AS ItemDisplaySeq, D.AcCompanyID, D.AcStockID, D.AcStockUOMID, D.ItemUnitPrice, D.ItemQuantity,
       D.ItemTotalPrice, D.AcTaxID, D.StockDescription1, D.StockBarcode, CAST(SC.StockUOMRate AS nvarchar(40)) AS StockUOMRate,
       'Y' AS MatchIsActive, 'AcCusSalesOrder' AS MatchType, D.AcCusSalesOrderMID AS MatchDocumentNo, D.ItemNo AS MatchItemNo
FROM (SELECT D.*, D.ItemQuantity - (ISNULL((SELECT SUM(X.ItemQuantity) FROM AcCusDeliveryOrderD X WHERE X.MatchType = 'AcCusSalesOrder' AND X.MatchDocumentNo = D.AcCusSalesOrderMID AND X.MatchItemNo = D.ItemNo), 0) + ISNULL((SELECT SUM(X.ItemQuantity) FROM AcCusInvoiceD X WHERE X.MatchType = 'AcCusSalesOrder' AND X.MatchDocumentNo = D.AcCusSalesOrderMID AND X.MatchItemNo = D.ItemNo), 0)) AS Balance FROM AcCusSalesOrderD D) D
JOIN AcCusSalesOrderM M ON M.AcCusSalesOrderMID = D.AcCusSalesOrderMID
LEFT JOIN AcStockCompany SC ON SC.AcStockID = D.AcStockID AND SC.AcStockUOMID = D.AcStockUOMID AND SC.AcCompanyID = D.AcCompanyID
WHERE M.AcCustomerID = @AcCustomerID AND M.AcCompanyID = @AcCompanyID AND (@IsFilterCurrency <> 'Y' OR M.AcCurrencyID = @AcCurrencyID) AND ISNULL(M.IsCancel, 'N') <> 'Y'
  AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + M.AcLocationID + '''', @AccessibleLocationFilter) > 0)
  AND D.Balance > 0
ORDER BY D.AcCusSalesOrderMID, D.ItemNo;
GO
-- The customer's open Invoice documents (a line still has a balance) for the import picker
CREATE OR ALTER PROCEDURE pfPopAcCusInvoiceM @AcCustomerID nvarchar(50), @AccessibleLocationFilter nvarchar(max), @AccessibleLocationIsFiltered nvarchar(1), @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50)
AS
SELECT 'N' AS Selected, M.AcCusInvoiceMID, M.AcCustomerID, M.AcLocationID, CONVERT(nvarchar(10), M.DocumentDate, 120) AS DocumentDate,
       CONVERT(nvarchar(10), M.DocumentDate, 120) AS DeliveryDate, M.AcTermID, M.AcSalesmanID,
       CAST(M.DocumentFinalAmount AS nvarchar(40)) AS DocumentFinalAmount, CAST(M.DocumentLocalFinalAmount AS nvarchar(40)) AS DocumentLocalFinalAmount,
       M.AcCurrencyID, M.CurrencyRate, M.RefDocumentNo, M.DocumentRemark, M.IsCancel, C.AcCustomerName, T.AcTermDesc, S.AcSalesmanName, L.AcLocationDesc,
       M.AcCompanyID, CO.AcCompanyName
FROM AcCusInvoiceM M
JOIN AcCustomer C ON C.AcCustomerID = M.AcCustomerID
LEFT JOIN AcTerm T ON T.AcTermID = M.AcTermID
LEFT JOIN AcSalesman S ON S.AcSalesmanID = M.AcSalesmanID
LEFT JOIN AcLocation L ON L.AcLocationID = M.AcLocationID
LEFT JOIN AcCompany CO ON CO.AcCompanyID = M.AcCompanyID
WHERE M.AcCustomerID = @AcCustomerID AND M.AcCompanyID = @AcCompanyID AND M.AcCurrencyID = @AcCurrencyID AND ISNULL(M.IsCancel, 'N') <> 'Y'
  AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + M.AcLocationID + '''', @AccessibleLocationFilter) > 0)
  AND EXISTS (SELECT 1 FROM AcCusInvoiceD D WHERE D.AcCusInvoiceMID = M.AcCusInvoiceMID AND D.ItemQuantity > ISNULL((SELECT SUM(X.ItemQuantity) FROM AcCusCreditNoteD X WHERE X.MatchType = 'AcCusInvoice' AND X.MatchDocumentNo = D.AcCusInvoiceMID AND X.MatchItemNo = D.ItemNo), 0))
ORDER BY M.DocumentDate, M.AcCusInvoiceMID;
GO
-- The lines of those documents with their balance (ordered less already matched by later documents)
CREATE OR ALTER PROCEDURE pfPopAcCusInvoiceD @AcCustomerID nvarchar(50), @AccessibleLocationFilter nvarchar(max), @AccessibleLocationIsFiltered nvarchar(1), @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50)
AS
SELECT 'N' AS Selected, D.Balance AS MatchQuantity, D.Balance AS ItemBalanceQuantity, D.AcCusInvoiceDID, D.AcCusInvoiceMID, D.ItemNo,
       CAST(D.ItemDisplaySeq AS nvarchar(20)) AS ItemDisplaySeq, D.AcCompanyID, D.AcStockID, D.AcStockUOMID, D.ItemUnitPrice, D.ItemQuantity,
       D.ItemTotalPrice, D.AcTaxID, D.StockDescription1, D.StockBarcode, CAST(SC.StockUOMRate AS nvarchar(40)) AS StockUOMRate,
       'Y' AS MatchIsActive, 'AcCusInvoice' AS MatchType, D.AcCusInvoiceMID AS MatchDocumentNo, D.ItemNo AS MatchItemNo
FROM (SELECT D.*, D.ItemQuantity - (ISNULL((SELECT SUM(X.ItemQuantity) FROM AcCusCreditNoteD X WHERE X.MatchType = 'AcCusInvoice' AND X.MatchDocumentNo = D.AcCusInvoiceMID AND X.MatchItemNo = D.ItemNo), 0)) AS Balance FROM AcCusInvoiceD D) D
JOIN AcCusInvoiceM M ON M.AcCusInvoiceMID = D.AcCusInvoiceMID
LEFT JOIN AcStockCompany SC ON SC.AcStockID = D.AcStockID AND SC.AcStockUOMID = D.AcStockUOMID AND SC.AcCompanyID = D.AcCompanyID
WHERE M.AcCustomerID = @AcCustomerID AND M.AcCompanyID = @AcCompanyID AND M.AcCurrencyID = @AcCurrencyID AND ISNULL(M.IsCancel, 'N') <> 'Y'
  AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + M.AcLocationID + '''', @AccessibleLocationFilter) > 0)
  AND D.Balance > 0
ORDER BY D.AcCusInvoiceMID, D.ItemNo;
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
-- Customer aging, one row per statement document up to the as-at date
CREATE OR ALTER PROCEDURE pfims71780CusAgingListing @CustomerFilter nvarchar(max), @CustomerIsFiltered nvarchar(1), @SalesmanFilter nvarchar(max), @SalesmanIsFiltered nvarchar(1), @AreaFilter nvarchar(max), @AreaIsFiltered nvarchar(1), @AccountFilter nvarchar(max), @AccountIsFiltered nvarchar(1), @CurrencyFilter nvarchar(max), @CurrencyIsFiltered nvarchar(1), @AsAtDate datetime, @AcCompanyID nvarchar(50), @IsAgedWithTerm nvarchar(1), @WithPDC nvarchar(1), @WithPDCAmount nvarchar(1),
    @AgingOption int, @AgingType int, @AgeDay01 int, @AgeDay02 int, @AgeDay03 int, @AgeDay04 int, @AgeDay05 int, @AgeDay06 int, @AgeDay07 int, @AgeDay08 int, @AgeDay09 int, @AgeDay10 int, @AgeDay11 int, @GroupingOption int, @IsSuppressZero nvarchar(1), @IsShowDetail nvarchar(1)
AS
SELECT C.AcCustomerName, S.AcCurrencyID, S.AcCompanyID, S.DocumentDate, S.DocumentType, S.DocumentNo AS DocumentNumber, S.AmountBalance AS BalanceAmount
FROM AcCusStatementD S
JOIN AcCustomer C ON C.AcCustomerID = S.AcCustomerID
WHERE S.AcCompanyID = @AcCompanyID AND S.DocumentDate <= @AsAtDate AND (@IsSuppressZero <> 'Y' OR S.AmountBalance <> 0)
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
