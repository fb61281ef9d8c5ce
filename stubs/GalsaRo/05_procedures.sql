-- Stands in for the tenant's ERP database (GalsaRo): the ERP procedures (pf*) the project calls, each in its plainest
-- working form computed from the tables of 01_tables.sql. Loaded by stubs/GalsaRo (GalsaRoLoader).
-- Matching: a line consumes an earlier document's line through MatchType (the earlier document's name without M/D),
-- MatchDocumentNo and MatchItemNo; Acvw_CusDocumentMatchQuantity sums what is matched per line.
USE GalsaRoDemo;
GO
CREATE VIEW Acvw_CusDocumentMatchQuantity AS
SELECT x.MatchType, x.MatchDocumentNo, x.MatchItemNo, SUM(x.ItemQuantity) AS MatchQuantity
FROM (SELECT MatchType, MatchDocumentNo, MatchItemNo, ItemQuantity FROM AcCusSalesOrderD WHERE MatchDocumentNo IS NOT NULL
      UNION ALL SELECT MatchType, MatchDocumentNo, MatchItemNo, ItemQuantity FROM AcCusDeliveryOrderD WHERE MatchDocumentNo IS NOT NULL
      UNION ALL SELECT MatchType, MatchDocumentNo, MatchItemNo, ItemQuantity FROM AcCusInvoiceD WHERE MatchDocumentNo IS NOT NULL
      UNION ALL SELECT MatchType, MatchDocumentNo, MatchItemNo, ItemQuantity FROM AcCusCreditNoteD WHERE MatchDocumentNo IS NOT NULL) x
GROUP BY x.MatchType, x.MatchDocumentNo, x.MatchItemNo;
GO

-- ===== WelroNia side =====
CREATE PROCEDURE pfGetStockPurchasePriceBySupplierID
    @AcCompanyID nvarchar(50), @AcStockID nvarchar(50), @AcStockUOMID nvarchar(50), @AcLocationID nvarchar(50) = NULL, @AcSupplierID nvarchar(50)
AS
BEGIN
    -- The supplier's last goods-receive price for the stock and UOM (at the location when given), else its listed price.
    SET NOCOUNT ON;
    DECLARE @Price decimal(19, 4);
    SELECT TOP 1 @Price = d.ItemUnitPrice
    FROM AcSupGoodsReceiveNoteD d JOIN AcSupGoodsReceiveNoteM m ON m.AcSupGoodsReceiveNoteMID = d.AcSupGoodsReceiveNoteMID
    WHERE m.AcCompanyID = @AcCompanyID AND m.AcSupplierID = @AcSupplierID AND d.AcStockID = @AcStockID AND d.AcStockUOMID = @AcStockUOMID
      AND (ISNULL(@AcLocationID, '') = '' OR m.AcLocationID = @AcLocationID)
    ORDER BY m.DocumentDate DESC;
    IF @Price IS NULL
        SELECT TOP 1 @Price = SupplierPrice FROM AcStockSupplierAs WHERE AcSupplierID = @AcSupplierID AND AcStockID = @AcStockID AND AcStockUOMID = @AcStockUOMID;
    SELECT @Price AS PurchasePrice;
END
GO

-- ===== Login, settings, location access =====
CREATE PROCEDURE pfGetCompanySystemSetting
    @CompanyID nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT s.*, c.TaxGstRegistrationNo AS TaxGSTRegistrationNo, c.RegistrationNo, c.TaxSVTRegistrationNo, c.TaxSLTRegistrationNo, c.AcCurrencyID,
           c.EInvoiceRegName, c.EInvoiceRegTIN, c.EInvoiceRegNumber, c.EInvoiceIsMalaysian, c.EInvoiceRegType, c.EInvoiceRegNumber_NRIC,
           c.EInvoiceRegNumber_PASSPORT, c.EInvoiceRegNumber_BRN, c.EInvoiceRegNumber_ARMY, c.EInvoiceRegSSTNumber, c.EInvoiceRegTourismTaxRegNumber,
           c.EInvoiceRegEmail, c.AcEInvoiceSupplierMSICID, c.EInvoiceRegBusinessActivityDescription, c.EInvoiceRegContactNumber, c.EInvoiceAddressLine0,
           c.EInvoiceAddressLine1, c.EInvoiceAddressLine2, c.EInvoiceAddressPostalZone, c.EInvoiceAddressCityName, c.AcEInvoiceAddressStateID,
           c.AcEInvoiceAddressCountryID, st.AcEInvoiceAddressStateDesc, CAST(cu.CurrencyRate AS nvarchar(30)) AS CurrencyRate
    FROM AcCompanySystemSetting s
    JOIN AcCompany c ON c.AcCompanyID = s.AcCompanyID
    LEFT JOIN AcEInvoiceAddressState st ON st.AcEInvoiceAddressStateID = c.AcEInvoiceAddressStateID
    LEFT JOIN AcCurrency cu ON cu.AcCurrencyID = c.AcCurrencyID
    WHERE s.AcCompanyID = @CompanyID;
END
GO
CREATE PROCEDURE pfGetLocationControl_IsEnabled
    @AcObjectID nvarchar(100), @AcCompanyID nvarchar(50)
AS
BEGIN
    -- 'Y' when the company enables location control and the document (object) is kept to the user's locations.
    SET NOCOUNT ON;
    SELECT CASE WHEN EXISTS (SELECT 1 FROM AcDocumentD WHERE AcDocumentDID = @AcObjectID AND IsLocationControl = 'Y')
                 AND EXISTS (SELECT 1 FROM AcCompanySystemSetting WHERE AcCompanyID = @AcCompanyID AND EnableLocationControl = 'Y')
                THEN 'Y' ELSE 'N' END AS IsEnabled;
END
GO
CREATE PROCEDURE pfGetUserLocationAccessibleReportFilter
    @AcUserID nvarchar(50), @AcCompanyID nvarchar(50)
AS
BEGIN
    -- The company's locations the user may use, quoted and joined by commas: 'HQ-01','HQ-02'. The pfPop* procedures take it back.
    SET NOCOUNT ON;
    SELECT STRING_AGG('''' + l.AcLocationID + '''', ',') AS AccessibleLocationFilter
    FROM AcLocation l
    WHERE l.AcCompanyID = @AcCompanyID
      AND (EXISTS (SELECT 1 FROM AcUserDefaultLocation d WHERE d.AcUserID = @AcUserID AND d.IsEnableAccessAllLocation = 'Y')
           OR EXISTS (SELECT 1 FROM AcUserLocationAs a WHERE a.AcUserID = @AcUserID AND a.AcLocationID = l.AcLocationID AND a.IsAllow = 'Y'));
END
GO

-- ===== Running numbers =====
CREATE PROCEDURE pfGetSystemDocument
    @AcDocumentDID nvarchar(50), @AcCompanyID nvarchar(50), @AcUserID nvarchar(50) = NULL
AS
BEGIN
    -- The company's series for the document; the default one Selected. The next number is LastNumber + 1 padded to Digit.
    SET NOCOUNT ON;
    SELECT AcDocumentAsID, Prefix, CAST(LastNumber AS nvarchar(20)) AS LastNumber, CAST(Digit AS nvarchar(10)) AS Digit, AcDocumentAsDesc,
           ISNULL(YearMonthFormat, '') AS YearMonthFormat, ISNULL(EnableRunningNumberByYearMonth, 'N') AS EnableRunningNumberByYearMonth,
           CASE WHEN IsDefault = 'Y' THEN 'Y' ELSE 'N' END AS Selected,
           ISNULL(Prefix, '') + RIGHT(REPLICATE('0', Digit) + CAST(LastNumber + 1 AS nvarchar(20)), Digit) AS NextPossibleNumber,
           RIGHT(REPLICATE('0', Digit) + CAST(LastNumber + 1 AS nvarchar(20)), Digit) AS NextPossibleNumberOnly
    FROM AcDocumentAs
    WHERE AcDocumentDID = @AcDocumentDID AND AcCompanyID = @AcCompanyID
    ORDER BY CASE WHEN IsDefault = 'Y' THEN 0 ELSE 1 END, AcDocumentAsID;
END
GO
CREATE PROCEDURE pfGetSystemDocumentYearMonth
    @AcDocumentAsID nvarchar(50)
AS
BEGIN
    -- Per year of the series, the next number of each month (months not used yet start at 1).
    SET NOCOUNT ON;
    SELECT a.AcDocumentAsID + '-' + CAST(y.YearID AS nvarchar(4)) AS AcDocumentYearMonthID, a.AcDocumentAsID, y.YearID, CAST(a.Digit AS nvarchar(10)) AS Digit,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 1), 0) + 1 AS nvarchar(20)), a.Digit) AS M01NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 2), 0) + 1 AS nvarchar(20)), a.Digit) AS M02NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 3), 0) + 1 AS nvarchar(20)), a.Digit) AS M03NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 4), 0) + 1 AS nvarchar(20)), a.Digit) AS M04NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 5), 0) + 1 AS nvarchar(20)), a.Digit) AS M05NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 6), 0) + 1 AS nvarchar(20)), a.Digit) AS M06NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 7), 0) + 1 AS nvarchar(20)), a.Digit) AS M07NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 8), 0) + 1 AS nvarchar(20)), a.Digit) AS M08NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 9), 0) + 1 AS nvarchar(20)), a.Digit) AS M09NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 10), 0) + 1 AS nvarchar(20)), a.Digit) AS M10NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 11), 0) + 1 AS nvarchar(20)), a.Digit) AS M11NextPossibleNumberOnly,
        RIGHT(REPLICATE('0', a.Digit) + CAST(ISNULL((SELECT ym.LastNumber FROM AcDocumentYearMonth ym WHERE ym.AcDocumentAsID = a.AcDocumentAsID AND ym.YearMonthID = y.YearID * 100 + 12), 0) + 1 AS nvarchar(20)), a.Digit) AS M12NextPossibleNumberOnly
    FROM AcDocumentAs a
    CROSS JOIN (SELECT YearMonthID / 100 AS YearID FROM AcDocumentYearMonth WHERE AcDocumentAsID = @AcDocumentAsID
                UNION SELECT YEAR(GETDATE())) y
    WHERE a.AcDocumentAsID = @AcDocumentAsID
    ORDER BY y.YearID;
END
GO
CREATE PROCEDURE pfSetSystemDocumentNextNumber
    @AcDocumentDID nvarchar(50), @AcDocumentAsID nvarchar(50), @AcCompanyID nvarchar(50), @DocumentDate datetime
AS
BEGIN
    -- Consumes the number just used: the series' LastNumber, or the month's when the series runs by year and month.
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM AcDocumentAs WHERE AcDocumentAsID = @AcDocumentAsID AND EnableRunningNumberByYearMonth = 'Y')
    BEGIN
        DECLARE @YearMonthID int = YEAR(@DocumentDate) * 100 + MONTH(@DocumentDate);
        IF NOT EXISTS (SELECT 1 FROM AcDocumentYearMonth WHERE AcDocumentAsID = @AcDocumentAsID AND YearMonthID = @YearMonthID)
            INSERT INTO AcDocumentYearMonth (AcDocumentAsID, YearMonthID, LastNumber) VALUES (@AcDocumentAsID, @YearMonthID, 0);
        UPDATE AcDocumentYearMonth SET LastNumber = LastNumber + 1 WHERE AcDocumentAsID = @AcDocumentAsID AND YearMonthID = @YearMonthID;
    END
    ELSE
        UPDATE AcDocumentAs SET LastNumber = LastNumber + 1
        WHERE AcDocumentAsID = @AcDocumentAsID AND AcDocumentDID = @AcDocumentDID AND AcCompanyID = @AcCompanyID;
END
GO
CREATE PROCEDURE pfGenLockForAcDocumentLockAs
    @AcDocumentAsID nvarchar(50), @CreateBy nvarchar(50), @AcDocumentLockAsID nvarchar(50)
AS
BEGIN
    -- Locks the series for the token: returns the lock row, or nothing while another token holds the series.
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM AcDocumentLockAs WHERE AcDocumentAsID = @AcDocumentAsID AND AcDocumentLockAsID <> @AcDocumentLockAsID)
        RETURN;
    IF NOT EXISTS (SELECT 1 FROM AcDocumentLockAs WHERE AcDocumentAsID = @AcDocumentAsID AND AcDocumentLockAsID = @AcDocumentLockAsID)
        INSERT INTO AcDocumentLockAs (AcDocumentLockAsID, AcDocumentAsID, CreateBy, CreateDate) VALUES (@AcDocumentLockAsID, @AcDocumentAsID, @CreateBy, GETDATE());
    SELECT AcDocumentLockAsID, AcDocumentAsID, CreateBy, CreateDate FROM AcDocumentLockAs WHERE AcDocumentLockAsID = @AcDocumentLockAsID AND AcDocumentAsID = @AcDocumentAsID;
END
GO
CREATE PROCEDURE pfAcDocumentAsUpdateNextNumberByLock
    @AcDocumentLockAsID nvarchar(50), @DocumentDate datetime
AS
BEGIN
    -- Consumes the next number of the series the token has locked.
    SET NOCOUNT ON;
    DECLARE @AsID nvarchar(50), @DID nvarchar(50), @CompanyID nvarchar(50);
    SELECT TOP 1 @AsID = a.AcDocumentAsID, @DID = a.AcDocumentDID, @CompanyID = a.AcCompanyID
    FROM AcDocumentLockAs k JOIN AcDocumentAs a ON a.AcDocumentAsID = k.AcDocumentAsID
    WHERE k.AcDocumentLockAsID = @AcDocumentLockAsID;
    IF @AsID IS NOT NULL
        EXEC pfSetSystemDocumentNextNumber @DID, @AsID, @CompanyID, @DocumentDate;
END
GO
CREATE PROCEDURE pfAcCusQuotationMDuplicateCheck
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT AcCusQuotationMID FROM AcCusQuotationM WHERE AcCusQuotationMID = @DocumentNumber;
END
GO
CREATE PROCEDURE pfAcCusSalesOrderMDuplicateCheck
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT AcCusSalesOrderMID FROM AcCusSalesOrderM WHERE AcCusSalesOrderMID = @DocumentNumber;
END
GO
CREATE PROCEDURE pfAcCusInvoiceMDuplicateCheck
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT AcCusInvoiceMID FROM AcCusInvoiceM WHERE AcCusInvoiceMID = @DocumentNumber;
END
GO
CREATE PROCEDURE pfAcCusCreditNoteMDuplicateCheck
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT AcCusCreditNoteMID FROM AcCusCreditNoteM WHERE AcCusCreditNoteMID = @DocumentNumber;
END
GO

-- ===== Tax, customers, matching =====
CREATE PROCEDURE pfGetTaxGLInfoByCompany
    @AcCompanyID nvarchar(50), @AcTaxID nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT t.AccountNo, a.AccountDesc
    FROM AcCompanyTaxAs t LEFT JOIN AcAccountChart a ON a.AccountNo = t.AccountNo AND a.AcCompanyID = t.AcCompanyID
    WHERE t.AcCompanyID = @AcCompanyID AND t.AcTaxID = @AcTaxID;
END
GO
CREATE PROCEDURE pfGetCustomerExceedCreditTermCount
    @CustomerID nvarchar(50), @IsExcludeDocumentNo nvarchar(1) = 'N', @ExcludeDocumentType nvarchar(50) = '', @ExcludeDocumentNo nvarchar(50) = ''
AS
BEGIN
    -- The customer's documents still owing past the days of the customer's term (one document may be left out).
    SET NOCOUNT ON;
    SELECT COUNT(*) AS ExceedCount
    FROM AcCusStatementM s
    JOIN AcCustomer c ON c.AcCustomerID = s.AcCustomerID
    LEFT JOIN AcTerm t ON t.AcTermID = c.AcTermID
    WHERE s.AcCustomerID = @CustomerID AND s.LocalBalanceAmount > 0 AND DATEADD(DAY, ISNULL(t.TermDays, 0), s.DocumentDate) < GETDATE()
      AND NOT (@IsExcludeDocumentNo = 'Y' AND s.DocumentType = @ExcludeDocumentType AND s.DocumentNo = @ExcludeDocumentNo);
END
GO
CREATE PROCEDURE pfGetDocumentStockMatchInfo
    @MatchType nvarchar(50), @MatchDocumentNo nvarchar(50), @MatchItemNo int
AS
BEGIN
    -- The source line a new line matches, with what is matched of it so far and what is left.
    SET NOCOUNT ON;
    DECLARE @Lines TABLE (DocumentNo nvarchar(50), ItemNo int, AcCompanyID nvarchar(50), AcStockID nvarchar(50), AcStockUOMID nvarchar(50), ItemQuantity decimal(19, 4));
    IF @MatchType = 'AcCusQuotation'
        INSERT INTO @Lines SELECT d.AcCusQuotationMID, d.ItemNo, m.AcCompanyID, d.AcStockID, d.AcStockUOMID, d.ItemQuantity
        FROM AcCusQuotationD d JOIN AcCusQuotationM m ON m.AcCusQuotationMID = d.AcCusQuotationMID WHERE d.AcCusQuotationMID = @MatchDocumentNo AND d.ItemNo = @MatchItemNo;
    ELSE IF @MatchType = 'AcCusSalesOrder'
        INSERT INTO @Lines SELECT d.AcCusSalesOrderMID, d.ItemNo, m.AcCompanyID, d.AcStockID, d.AcStockUOMID, d.ItemQuantity
        FROM AcCusSalesOrderD d JOIN AcCusSalesOrderM m ON m.AcCusSalesOrderMID = d.AcCusSalesOrderMID WHERE d.AcCusSalesOrderMID = @MatchDocumentNo AND d.ItemNo = @MatchItemNo;
    ELSE IF @MatchType = 'AcCusDeliveryOrder'
        INSERT INTO @Lines SELECT d.AcCusDeliveryOrderMID, d.ItemNo, m.AcCompanyID, d.AcStockID, d.AcStockUOMID, d.ItemQuantity
        FROM AcCusDeliveryOrderD d JOIN AcCusDeliveryOrderM m ON m.AcCusDeliveryOrderMID = d.AcCusDeliveryOrderMID WHERE d.AcCusDeliveryOrderMID = @MatchDocumentNo AND d.ItemNo = @MatchItemNo;
    ELSE IF @MatchType = 'AcCusInvoice'
        INSERT INTO @Lines SELECT d.AcCusInvoiceMID, d.ItemNo, m.AcCompanyID, d.AcStockID, d.AcStockUOMID, d.ItemQuantity
        FROM AcCusInvoiceD d JOIN AcCusInvoiceM m ON m.AcCusInvoiceMID = d.AcCusInvoiceMID WHERE d.AcCusInvoiceMID = @MatchDocumentNo AND d.ItemNo = @MatchItemNo;

    SELECT l.ItemQuantity - ISNULL(q.MatchQuantity, 0) AS ItemBalanceQuantity, ISNULL(q.MatchQuantity, 0) AS TotalMatchQuantity, l.DocumentNo, l.ItemNo,
           l.AcCompanyID, l.AcStockID, l.AcStockUOMID, l.ItemQuantity, sc.StockDescription1
    FROM @Lines l
    LEFT JOIN Acvw_CusDocumentMatchQuantity q ON q.MatchType = @MatchType AND q.MatchDocumentNo = l.DocumentNo AND q.MatchItemNo = l.ItemNo
    LEFT JOIN AcStockCompany sc ON sc.AcStockID = l.AcStockID AND sc.AcStockUOMID = l.AcStockUOMID AND sc.AcCompanyID = l.AcCompanyID;
END
GO
CREATE PROCEDURE pfSyncIMSAcCusShipToAddressAddNewUpdateExists
    @ID nvarchar(50), @CustomerID nvarchar(50), @ItemDisplaySeq int, @Address1 nvarchar(200), @Address2 nvarchar(200), @Address3 nvarchar(200),
    @Address4 nvarchar(200), @Phone1 nvarchar(50), @Phone2 nvarchar(50), @Fax nvarchar(50), @Contact1 nvarchar(200), @Contact2 nvarchar(200),
    @Attention nvarchar(200), @CreateBy nvarchar(50), @CreateDate datetime, @EditBy nvarchar(50), @EditDate datetime, @Stamp int
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM AcCusShipToAddress WHERE AcCusShipToAddressID = @ID)
        UPDATE AcCusShipToAddress
        SET AcCustomerID = @CustomerID, ItemDisplaySeq = @ItemDisplaySeq, ShipToAddress1 = @Address1, ShipToAddress2 = @Address2, ShipToAddress3 = @Address3,
            ShipToAddress4 = @Address4, ShipToPhone1 = @Phone1, ShipToPhone2 = @Phone2, ShipToFax = @Fax, ShipToContact1 = @Contact1, ShipToContact2 = @Contact2,
            ShipToAttention = @Attention, EditBy = @EditBy, EditDate = @EditDate, Stamp = Stamp + 1
        WHERE AcCusShipToAddressID = @ID;
    ELSE
        INSERT INTO AcCusShipToAddress (AcCusShipToAddressID, AcCustomerID, ItemDisplaySeq, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4,
            ShipToPhone1, ShipToPhone2, ShipToFax, ShipToContact1, ShipToContact2, ShipToAttention, CreateBy, CreateDate, EditBy, EditDate, Stamp)
        VALUES (@ID, @CustomerID, @ItemDisplaySeq, @Address1, @Address2, @Address3, @Address4, @Phone1, @Phone2, @Fax, @Contact1, @Contact2, @Attention,
            @CreateBy, @CreateDate, @EditBy, @EditDate, ISNULL(@Stamp, 0));
END
GO
CREATE PROCEDURE pfPopAcCusQuotationM
    @AcCustomerID nvarchar(50), @AccessibleLocationFilter nvarchar(max) = '', @AccessibleLocationIsFiltered nvarchar(1) = 'N', @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50)
AS
BEGIN
    -- The customer's documents of this kind with a line still open, for the import picker.
    SET NOCOUNT ON;
    SELECT 'N' AS Selected, m.AcCusQuotationMID, m.AcCustomerID, m.AcLocationID, CONVERT(nvarchar(30), m.DocumentDate, 120) AS DocumentDate, CONVERT(nvarchar(30), m.DeliveryDate, 120) AS DeliveryDate, m.AcTermID, m.AcSalesmanID, CAST(m.DocumentItemGrossTotal AS nvarchar(50)) AS DocumentItemGrossTotal, CAST(m.DocumentItemDiscountTotal AS nvarchar(50)) AS DocumentItemDiscountTotal, CAST(m.DocumentItemTotalPrice AS nvarchar(50)) AS DocumentItemTotalPrice, m.DocumentDiscountType, CAST(m.DocumentDiscountAmount AS nvarchar(50)) AS DocumentDiscountAmount, CAST(m.DocumentNetAmount AS nvarchar(50)) AS DocumentNetAmount, CAST(m.DocumentCentBalance AS nvarchar(50)) AS DocumentCentBalance, CAST(m.DocumentFinalAmount AS nvarchar(50)) AS DocumentFinalAmount, m.AcCurrencyID, m.CurrencyRate, CAST(m.DocumentLocalItemTotalPrice AS nvarchar(50)) AS DocumentLocalItemTotalPrice, CAST(m.DocumentLocalDiscountAmount AS nvarchar(50)) AS DocumentLocalDiscountAmount, CAST(m.DocumentLocalNetAmount AS nvarchar(50)) AS DocumentLocalNetAmount, CAST(m.DocumentLocalCentBalance AS nvarchar(50)) AS DocumentLocalCentBalance, CAST(m.DocumentLocalFinalAmount AS nvarchar(50)) AS DocumentLocalFinalAmount, m.RefDocumentNo, m.DocumentRemark, m.ExtraRemark1, m.ExtraRemark2, m.ExtraRemark3, m.ExtraRemark4, m.DocumentNote, CAST(m.DocumentItemGrossTotalWithGST AS nvarchar(50)) AS DocumentItemGrossTotalWithGST, CAST(m.DocumentItemGrossTotalWithoutGST AS nvarchar(50)) AS DocumentItemGrossTotalWithoutGST, CAST(m.DocumentItemDiscountAmountWithGST AS nvarchar(50)) AS DocumentItemDiscountAmountWithGST, CAST(m.DocumentItemDiscountAmountWithoutGST AS nvarchar(50)) AS DocumentItemDiscountAmountWithoutGST, CAST(m.DocumentItemTotalPriceWithGST AS nvarchar(50)) AS DocumentItemTotalPriceWithGST, CAST(m.DocumentItemTotalPriceWithoutGST AS nvarchar(50)) AS DocumentItemTotalPriceWithoutGST, CAST(m.DocumentItemGSTAmount AS nvarchar(50)) AS DocumentItemGSTAmount, CAST(m.DocumentItemLocalGSTAmount AS nvarchar(50)) AS DocumentItemLocalGSTAmount, CAST(m.DocumentLocalItemGrossTotal AS nvarchar(50)) AS DocumentLocalItemGrossTotal, CAST(m.DocumentLocalItemGrossTotalWithGST AS nvarchar(50)) AS DocumentLocalItemGrossTotalWithGST, CAST(m.DocumentLocalItemGrossTotalWithoutGST AS nvarchar(50)) AS DocumentLocalItemGrossTotalWithoutGST, CAST(m.DocumentLocalItemDiscountTotalWithGST AS nvarchar(50)) AS DocumentLocalItemDiscountTotalWithGST, CAST(m.DocumentLocalItemDiscountTotalWithoutGST AS nvarchar(50)) AS DocumentLocalItemDiscountTotalWithoutGST, m.IsCancel, m.DocumentYourReference, m.ShipToRemark, m.ShipToShipVia, m.ShipToAddress1, m.ShipToAddress2, m.ShipToAddress3, m.ShipToAddress4, m.ShipToPhone1, m.ShipToPhone2, m.ShipToFax, m.ShipToContact1, m.ShipToContact2, m.ShipToAttention, m.AcAccountJobID, m.AcAccountDepartmentID, c.AcCustomerName, t.AcTermDesc, s.AcSalesmanName, l.AcLocationDesc, m.AcCompanyID, co.AcCompanyName, m.SSTExemptionCertNumber
    FROM AcCusQuotationM m
    LEFT JOIN AcCustomer c ON c.AcCustomerID = m.AcCustomerID
    LEFT JOIN AcTerm t ON t.AcTermID = m.AcTermID
    LEFT JOIN AcSalesman s ON s.AcSalesmanID = m.AcSalesmanID
    LEFT JOIN AcLocation l ON l.AcLocationID = m.AcLocationID
    LEFT JOIN AcCompany co ON co.AcCompanyID = m.AcCompanyID
    WHERE m.AcCustomerID = @AcCustomerID AND m.AcCompanyID = @AcCompanyID AND ISNULL(m.IsCancel, 'N') <> 'Y' AND m.AcCurrencyID = @AcCurrencyID
      AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + m.AcLocationID + '''', ISNULL(@AccessibleLocationFilter, '')) > 0)
      AND EXISTS (SELECT 1 FROM AcCusQuotationD d LEFT JOIN Acvw_CusDocumentMatchQuantity q ON q.MatchType = 'AcCusQuotation' AND q.MatchDocumentNo = d.AcCusQuotationMID AND q.MatchItemNo = d.ItemNo
                   WHERE d.AcCusQuotationMID = m.AcCusQuotationMID AND d.ItemQuantity > ISNULL(q.MatchQuantity, 0))
    ORDER BY m.DocumentDate, m.AcCusQuotationMID;
END
GO
CREATE PROCEDURE pfPopAcCusQuotationD
    @AcCustomerID nvarchar(50), @AccessibleLocationFilter nvarchar(max) = '', @AccessibleLocationIsFiltered nvarchar(1) = 'N', @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50)
AS
BEGIN
    -- The open lines (ordered less matched) of the customer's documents of this kind, each pointing back at itself
    -- as the match of the line it is imported into.
    SET NOCOUNT ON;
    SELECT 'N' AS Selected, ISNULL(q.MatchQuantity, 0) AS MatchQuantity, d.ItemQuantity - ISNULL(q.MatchQuantity, 0) AS ItemBalanceQuantity, d.AcCusQuotationDID, d.AcCusQuotationMID, d.ItemNo, CAST(d.ItemDisplaySeq AS nvarchar(50)) AS ItemDisplaySeq, d.AcCompanyID, d.AcStockID, d.AcStockUOMID, d.ItemUnitPrice, d.ItemQuantity, d.ItemGrossTotal, d.ItemDiscountType, d.ItemDiscountAmount, d.ItemTotalPrice, d.ItemCurrencyRate, d.ItemLocalGrossTotal, d.ItemLocalDiscountAmount, d.ItemLocalTotalPrice, d.ItemRemark1, d.ItemRemark2, d.ItemRemark3, d.AcTaxID, d.ItemIsGSTInclusive, d.ItemGSTPercent, d.ItemUnitPriceInput, d.ItemUnitPriceWithGST, d.ItemUnitPriceWithoutGST, d.ItemGrossTotalWithGST, d.ItemGrossTotalWithoutGST, d.ItemDiscountAmountWithGST, d.ItemDiscountAmountWithoutGST, d.ItemTotalPriceWithGST, d.ItemTotalPriceWithoutGST, d.ItemGSTAmount, d.ItemLocalGSTAmount, d.ItemLocalGrossTotalWithGST, d.ItemLocalGrossTotalWithoutGST, d.ItemLocalDiscountAmountWithGST, d.ItemLocalDiscountAmountWithoutGST, d.ItemLocalTotalPriceWithGST, d.ItemLocalTotalPriceWithoutGST, d.ItemIsCapitalGoods, d.AccountNoItem, d.AccountNoGST, d.AcAccountJobID, d.AcAccountDepartmentID, d.StockDescription1, sc.StockDescription2, CAST(sc.StockUOMRate AS nvarchar(50)) AS StockUOMRate, d.StockBarcode, sc.AcStockBrandID, sc.AcStockCategoryID, sc.AcStockGroupID, sc.AcStockColorID, sc.AcStockSizeID, sc.AcStockUDGroup1ID, sc.AcStockUDGroup2ID, sc.AcStockUDGroup3ID, sc.StockArticleNo, sc.StockISBN, u.AcStockUOMDesc, br.AcStockBrandDesc, ca.AcStockCategoryDesc, gr.AcStockGroupDesc, cl.AcStockColorDesc, sz.AcStockSizeDesc, u1.AcStockUDGroup1Desc, u2.AcStockUDGroup2Desc, u3.AcStockUDGroup3Desc, d.AcTariffID, sc.AcEInvoiceItemClassificationID, sc.AcEInvoiceItemTaxTypeID, 'Y' AS MatchIsActive, 'AcCusQuotation' AS MatchType, d.AcCusQuotationMID AS MatchDocumentNo, d.ItemNo AS MatchItemNo
    FROM AcCusQuotationD d
    JOIN AcCusQuotationM m ON m.AcCusQuotationMID = d.AcCusQuotationMID
    LEFT JOIN Acvw_CusDocumentMatchQuantity q ON q.MatchType = 'AcCusQuotation' AND q.MatchDocumentNo = d.AcCusQuotationMID AND q.MatchItemNo = d.ItemNo
    LEFT JOIN AcStockCompany sc ON sc.AcStockID = d.AcStockID AND sc.AcStockUOMID = d.AcStockUOMID AND sc.AcCompanyID = m.AcCompanyID
    LEFT JOIN AcStockUOM u ON u.AcStockUOMID = d.AcStockUOMID
    LEFT JOIN AcStockBrand br ON br.AcStockBrandID = sc.AcStockBrandID
    LEFT JOIN AcStockCategory ca ON ca.AcStockCategoryID = sc.AcStockCategoryID
    LEFT JOIN AcStockGroup gr ON gr.AcStockGroupID = sc.AcStockGroupID
    LEFT JOIN AcStockColor cl ON cl.AcStockColorID = sc.AcStockColorID
    LEFT JOIN AcStockSize sz ON sz.AcStockSizeID = sc.AcStockSizeID
    LEFT JOIN AcStockUDGroup1 u1 ON u1.AcStockUDGroup1ID = sc.AcStockUDGroup1ID
    LEFT JOIN AcStockUDGroup2 u2 ON u2.AcStockUDGroup2ID = sc.AcStockUDGroup2ID
    LEFT JOIN AcStockUDGroup3 u3 ON u3.AcStockUDGroup3ID = sc.AcStockUDGroup3ID
    WHERE m.AcCustomerID = @AcCustomerID AND m.AcCompanyID = @AcCompanyID AND ISNULL(m.IsCancel, 'N') <> 'Y'
      AND m.AcCurrencyID = @AcCurrencyID
      AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + m.AcLocationID + '''', ISNULL(@AccessibleLocationFilter, '')) > 0)
      AND d.ItemQuantity > ISNULL(q.MatchQuantity, 0)
    ORDER BY m.DocumentDate, d.AcCusQuotationMID, d.ItemNo;
END
GO
CREATE PROCEDURE pfPopAcCusSalesOrderM
    @AcCustomerID nvarchar(50), @AccessibleLocationFilter nvarchar(max) = '', @AccessibleLocationIsFiltered nvarchar(1) = 'N', @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50), @IsFilterCurrency nvarchar(1) = 'Y'
AS
BEGIN
    -- The customer's documents of this kind with a line still open, for the import picker.
    SET NOCOUNT ON;
    SELECT 'N' AS Selected, m.AcCusSalesOrderMID, m.AcCustomerID, m.AcLocationID, CONVERT(nvarchar(30), m.DocumentDate, 120) AS DocumentDate, CONVERT(nvarchar(30), m.DeliveryDate, 120) AS DeliveryDate, m.AcTermID, m.AcSalesmanID, CAST(m.DocumentItemGrossTotal AS nvarchar(50)) AS DocumentItemGrossTotal, CAST(m.DocumentItemDiscountTotal AS nvarchar(50)) AS DocumentItemDiscountTotal, CAST(m.DocumentItemTotalPrice AS nvarchar(50)) AS DocumentItemTotalPrice, m.DocumentDiscountType, CAST(m.DocumentDiscountAmount AS nvarchar(50)) AS DocumentDiscountAmount, CAST(m.DocumentNetAmount AS nvarchar(50)) AS DocumentNetAmount, CAST(m.DocumentCentBalance AS nvarchar(50)) AS DocumentCentBalance, CAST(m.DocumentFinalAmount AS nvarchar(50)) AS DocumentFinalAmount, m.AcCurrencyID, m.CurrencyRate, CAST(m.DocumentLocalItemTotalPrice AS nvarchar(50)) AS DocumentLocalItemTotalPrice, CAST(m.DocumentLocalDiscountAmount AS nvarchar(50)) AS DocumentLocalDiscountAmount, CAST(m.DocumentLocalNetAmount AS nvarchar(50)) AS DocumentLocalNetAmount, CAST(m.DocumentLocalCentBalance AS nvarchar(50)) AS DocumentLocalCentBalance, CAST(m.DocumentLocalFinalAmount AS nvarchar(50)) AS DocumentLocalFinalAmount, m.RefDocumentNo, m.DocumentRemark, m.ExtraRemark1, m.ExtraRemark2, m.ExtraRemark3, m.ExtraRemark4, m.DocumentNote, CAST(m.DocumentItemGrossTotalWithGST AS nvarchar(50)) AS DocumentItemGrossTotalWithGST, CAST(m.DocumentItemGrossTotalWithoutGST AS nvarchar(50)) AS DocumentItemGrossTotalWithoutGST, CAST(m.DocumentItemDiscountAmountWithGST AS nvarchar(50)) AS DocumentItemDiscountAmountWithGST, CAST(m.DocumentItemDiscountAmountWithoutGST AS nvarchar(50)) AS DocumentItemDiscountAmountWithoutGST, CAST(m.DocumentItemTotalPriceWithGST AS nvarchar(50)) AS DocumentItemTotalPriceWithGST, CAST(m.DocumentItemTotalPriceWithoutGST AS nvarchar(50)) AS DocumentItemTotalPriceWithoutGST, CAST(m.DocumentItemGSTAmount AS nvarchar(50)) AS DocumentItemGSTAmount, CAST(m.DocumentItemLocalGSTAmount AS nvarchar(50)) AS DocumentItemLocalGSTAmount, CAST(m.DocumentLocalItemGrossTotal AS nvarchar(50)) AS DocumentLocalItemGrossTotal, CAST(m.DocumentLocalItemGrossTotalWithGST AS nvarchar(50)) AS DocumentLocalItemGrossTotalWithGST, CAST(m.DocumentLocalItemGrossTotalWithoutGST AS nvarchar(50)) AS DocumentLocalItemGrossTotalWithoutGST, CAST(m.DocumentLocalItemDiscountTotalWithGST AS nvarchar(50)) AS DocumentLocalItemDiscountTotalWithGST, CAST(m.DocumentLocalItemDiscountTotalWithoutGST AS nvarchar(50)) AS DocumentLocalItemDiscountTotalWithoutGST, m.IsCancel, m.DocumentYourReference, m.ShipToRemark, m.ShipToShipVia, m.ShipToAddress1, m.ShipToAddress2, m.ShipToAddress3, m.ShipToAddress4, m.ShipToPhone1, m.ShipToPhone2, m.ShipToFax, m.ShipToContact1, m.ShipToContact2, m.ShipToAttention, m.AcAccountJobID, m.AcAccountDepartmentID, c.AcCustomerName, t.AcTermDesc, s.AcSalesmanName, l.AcLocationDesc, m.AcCompanyID, co.AcCompanyName, m.SSTExemptionCertNumber
    FROM AcCusSalesOrderM m
    LEFT JOIN AcCustomer c ON c.AcCustomerID = m.AcCustomerID
    LEFT JOIN AcTerm t ON t.AcTermID = m.AcTermID
    LEFT JOIN AcSalesman s ON s.AcSalesmanID = m.AcSalesmanID
    LEFT JOIN AcLocation l ON l.AcLocationID = m.AcLocationID
    LEFT JOIN AcCompany co ON co.AcCompanyID = m.AcCompanyID
    WHERE m.AcCustomerID = @AcCustomerID AND m.AcCompanyID = @AcCompanyID AND ISNULL(m.IsCancel, 'N') <> 'Y' AND (@IsFilterCurrency <> 'Y' OR m.AcCurrencyID = @AcCurrencyID)
      AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + m.AcLocationID + '''', ISNULL(@AccessibleLocationFilter, '')) > 0)
      AND EXISTS (SELECT 1 FROM AcCusSalesOrderD d LEFT JOIN Acvw_CusDocumentMatchQuantity q ON q.MatchType = 'AcCusSalesOrder' AND q.MatchDocumentNo = d.AcCusSalesOrderMID AND q.MatchItemNo = d.ItemNo
                   WHERE d.AcCusSalesOrderMID = m.AcCusSalesOrderMID AND d.ItemQuantity > ISNULL(q.MatchQuantity, 0))
    ORDER BY m.DocumentDate, m.AcCusSalesOrderMID;
END
GO
CREATE PROCEDURE pfPopAcCusSalesOrderD
    @AcCustomerID nvarchar(50), @AcPurchaseGroupMID nvarchar(50) = '', @IsFilteredPurchaseGroup nvarchar(1) = 'N', @AcUserID nvarchar(50) = '', @AccessibleLocationFilter nvarchar(max) = '', @AccessibleLocationIsFiltered nvarchar(1) = 'N', @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50), @IsFilterCurrency nvarchar(1) = 'Y'
AS
BEGIN
    -- The open lines (ordered less matched) of the customer's documents of this kind, each pointing back at itself
    -- as the match of the line it is imported into. The seed keeps no purchase groups, so that filter takes nothing out.
    SET NOCOUNT ON;
    SELECT 'N' AS Selected, ISNULL(q.MatchQuantity, 0) AS MatchQuantity, d.ItemQuantity - ISNULL(q.MatchQuantity, 0) AS ItemBalanceQuantity, d.AcCusSalesOrderDID, d.AcCusSalesOrderMID, d.ItemNo, CAST(d.ItemDisplaySeq AS nvarchar(50)) AS ItemDisplaySeq, d.AcCompanyID, d.AcStockID, d.AcStockUOMID, d.ItemUnitPrice, d.ItemQuantity, d.ItemGrossTotal, d.ItemDiscountType, d.ItemDiscountAmount, d.ItemTotalPrice, d.ItemCurrencyRate, d.ItemLocalGrossTotal, d.ItemLocalDiscountAmount, d.ItemLocalTotalPrice, d.ItemRemark1, d.ItemRemark2, d.ItemRemark3, d.AcTaxID, d.ItemIsGSTInclusive, d.ItemGSTPercent, d.ItemUnitPriceInput, d.ItemUnitPriceWithGST, d.ItemUnitPriceWithoutGST, d.ItemGrossTotalWithGST, d.ItemGrossTotalWithoutGST, d.ItemDiscountAmountWithGST, d.ItemDiscountAmountWithoutGST, d.ItemTotalPriceWithGST, d.ItemTotalPriceWithoutGST, d.ItemGSTAmount, d.ItemLocalGSTAmount, d.ItemLocalGrossTotalWithGST, d.ItemLocalGrossTotalWithoutGST, d.ItemLocalDiscountAmountWithGST, d.ItemLocalDiscountAmountWithoutGST, d.ItemLocalTotalPriceWithGST, d.ItemLocalTotalPriceWithoutGST, d.ItemIsCapitalGoods, d.AccountNoItem, d.AccountNoGST, d.AcAccountJobID, d.AcAccountDepartmentID, d.StockDescription1, sc.StockDescription2, CAST(sc.StockUOMRate AS nvarchar(50)) AS StockUOMRate, d.StockBarcode, sc.AcStockBrandID, sc.AcStockCategoryID, sc.AcStockGroupID, sc.AcStockColorID, sc.AcStockSizeID, sc.AcStockUDGroup1ID, sc.AcStockUDGroup2ID, sc.AcStockUDGroup3ID, sc.StockArticleNo, sc.StockISBN, u.AcStockUOMDesc, br.AcStockBrandDesc, ca.AcStockCategoryDesc, gr.AcStockGroupDesc, cl.AcStockColorDesc, sz.AcStockSizeDesc, u1.AcStockUDGroup1Desc, u2.AcStockUDGroup2Desc, u3.AcStockUDGroup3Desc, d.AcTariffID, sc.AcEInvoiceItemClassificationID, sc.AcEInvoiceItemTaxTypeID, 'Y' AS MatchIsActive, 'AcCusSalesOrder' AS MatchType, d.AcCusSalesOrderMID AS MatchDocumentNo, d.ItemNo AS MatchItemNo
    FROM AcCusSalesOrderD d
    JOIN AcCusSalesOrderM m ON m.AcCusSalesOrderMID = d.AcCusSalesOrderMID
    LEFT JOIN Acvw_CusDocumentMatchQuantity q ON q.MatchType = 'AcCusSalesOrder' AND q.MatchDocumentNo = d.AcCusSalesOrderMID AND q.MatchItemNo = d.ItemNo
    LEFT JOIN AcStockCompany sc ON sc.AcStockID = d.AcStockID AND sc.AcStockUOMID = d.AcStockUOMID AND sc.AcCompanyID = m.AcCompanyID
    LEFT JOIN AcStockUOM u ON u.AcStockUOMID = d.AcStockUOMID
    LEFT JOIN AcStockBrand br ON br.AcStockBrandID = sc.AcStockBrandID
    LEFT JOIN AcStockCategory ca ON ca.AcStockCategoryID = sc.AcStockCategoryID
    LEFT JOIN AcStockGroup gr ON gr.AcStockGroupID = sc.AcStockGroupID
    LEFT JOIN AcStockColor cl ON cl.AcStockColorID = sc.AcStockColorID
    LEFT JOIN AcStockSize sz ON sz.AcStockSizeID = sc.AcStockSizeID
    LEFT JOIN AcStockUDGroup1 u1 ON u1.AcStockUDGroup1ID = sc.AcStockUDGroup1ID
    LEFT JOIN AcStockUDGroup2 u2 ON u2.AcStockUDGroup2ID = sc.AcStockUDGroup2ID
    LEFT JOIN AcStockUDGroup3 u3 ON u3.AcStockUDGroup3ID = sc.AcStockUDGroup3ID
    WHERE m.AcCustomerID = @AcCustomerID AND m.AcCompanyID = @AcCompanyID AND ISNULL(m.IsCancel, 'N') <> 'Y'
      AND (@IsFilterCurrency <> 'Y' OR m.AcCurrencyID = @AcCurrencyID)
      AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + m.AcLocationID + '''', ISNULL(@AccessibleLocationFilter, '')) > 0)
      AND d.ItemQuantity > ISNULL(q.MatchQuantity, 0)
    ORDER BY m.DocumentDate, d.AcCusSalesOrderMID, d.ItemNo;
END
GO
CREATE PROCEDURE pfPopAcCusInvoiceM
    @AcCustomerID nvarchar(50), @AccessibleLocationFilter nvarchar(max) = '', @AccessibleLocationIsFiltered nvarchar(1) = 'N', @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50)
AS
BEGIN
    -- The customer's documents of this kind with a line still open, for the import picker.
    SET NOCOUNT ON;
    SELECT 'N' AS Selected, m.AcCusInvoiceMID, m.AcCustomerID, m.AcLocationID, CONVERT(nvarchar(30), m.DocumentDate, 120) AS DocumentDate, m.AcTermID, m.AcSalesmanID, CAST(m.DocumentItemGrossTotal AS nvarchar(50)) AS DocumentItemGrossTotal, CAST(m.DocumentItemDiscountTotal AS nvarchar(50)) AS DocumentItemDiscountTotal, CAST(m.DocumentItemTotalPrice AS nvarchar(50)) AS DocumentItemTotalPrice, m.DocumentDiscountType, CAST(m.DocumentDiscountAmount AS nvarchar(50)) AS DocumentDiscountAmount, CAST(m.DocumentNetAmount AS nvarchar(50)) AS DocumentNetAmount, CAST(m.DocumentCentBalance AS nvarchar(50)) AS DocumentCentBalance, CAST(m.DocumentFinalAmount AS nvarchar(50)) AS DocumentFinalAmount, m.AcCurrencyID, m.CurrencyRate, CAST(m.DocumentLocalItemTotalPrice AS nvarchar(50)) AS DocumentLocalItemTotalPrice, CAST(m.DocumentLocalDiscountAmount AS nvarchar(50)) AS DocumentLocalDiscountAmount, CAST(m.DocumentLocalNetAmount AS nvarchar(50)) AS DocumentLocalNetAmount, CAST(m.DocumentLocalCentBalance AS nvarchar(50)) AS DocumentLocalCentBalance, CAST(m.DocumentLocalFinalAmount AS nvarchar(50)) AS DocumentLocalFinalAmount, m.RefDocumentNo, m.DocumentRemark, m.ExtraRemark1, m.ExtraRemark2, m.ExtraRemark3, m.ExtraRemark4, m.DocumentNote, CAST(m.DocumentItemGrossTotalWithGST AS nvarchar(50)) AS DocumentItemGrossTotalWithGST, CAST(m.DocumentItemGrossTotalWithoutGST AS nvarchar(50)) AS DocumentItemGrossTotalWithoutGST, CAST(m.DocumentItemDiscountAmountWithGST AS nvarchar(50)) AS DocumentItemDiscountAmountWithGST, CAST(m.DocumentItemDiscountAmountWithoutGST AS nvarchar(50)) AS DocumentItemDiscountAmountWithoutGST, CAST(m.DocumentItemTotalPriceWithGST AS nvarchar(50)) AS DocumentItemTotalPriceWithGST, CAST(m.DocumentItemTotalPriceWithoutGST AS nvarchar(50)) AS DocumentItemTotalPriceWithoutGST, CAST(m.DocumentItemGSTAmount AS nvarchar(50)) AS DocumentItemGSTAmount, CAST(m.DocumentItemLocalGSTAmount AS nvarchar(50)) AS DocumentItemLocalGSTAmount, CAST(m.DocumentLocalItemGrossTotal AS nvarchar(50)) AS DocumentLocalItemGrossTotal, CAST(m.DocumentLocalItemGrossTotalWithGST AS nvarchar(50)) AS DocumentLocalItemGrossTotalWithGST, CAST(m.DocumentLocalItemGrossTotalWithoutGST AS nvarchar(50)) AS DocumentLocalItemGrossTotalWithoutGST, CAST(m.DocumentLocalItemDiscountTotalWithGST AS nvarchar(50)) AS DocumentLocalItemDiscountTotalWithGST, CAST(m.DocumentLocalItemDiscountTotalWithoutGST AS nvarchar(50)) AS DocumentLocalItemDiscountTotalWithoutGST, m.IsCancel, m.DocumentYourReference, m.ShipToRemark, m.ShipToShipVia, m.ShipToAddress1, m.ShipToAddress2, m.ShipToAddress3, m.ShipToAddress4, m.ShipToPhone1, m.ShipToPhone2, m.ShipToFax, m.ShipToContact1, m.ShipToContact2, m.ShipToAttention, m.AcAccountJobID, m.AcAccountDepartmentID, c.AcCustomerName, t.AcTermDesc, s.AcSalesmanName, l.AcLocationDesc, m.AcCompanyID, co.AcCompanyName, m.SSTExemptionCertNumber
    FROM AcCusInvoiceM m
    LEFT JOIN AcCustomer c ON c.AcCustomerID = m.AcCustomerID
    LEFT JOIN AcTerm t ON t.AcTermID = m.AcTermID
    LEFT JOIN AcSalesman s ON s.AcSalesmanID = m.AcSalesmanID
    LEFT JOIN AcLocation l ON l.AcLocationID = m.AcLocationID
    LEFT JOIN AcCompany co ON co.AcCompanyID = m.AcCompanyID
    WHERE m.AcCustomerID = @AcCustomerID AND m.AcCompanyID = @AcCompanyID AND ISNULL(m.IsCancel, 'N') <> 'Y' AND m.AcCurrencyID = @AcCurrencyID
      AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + m.AcLocationID + '''', ISNULL(@AccessibleLocationFilter, '')) > 0)
      AND EXISTS (SELECT 1 FROM AcCusInvoiceD d LEFT JOIN Acvw_CusDocumentMatchQuantity q ON q.MatchType = 'AcCusInvoice' AND q.MatchDocumentNo = d.AcCusInvoiceMID AND q.MatchItemNo = d.ItemNo
                   WHERE d.AcCusInvoiceMID = m.AcCusInvoiceMID AND d.ItemQuantity > ISNULL(q.MatchQuantity, 0))
    ORDER BY m.DocumentDate, m.AcCusInvoiceMID;
END
GO
CREATE PROCEDURE pfPopAcCusInvoiceD
    @AcCustomerID nvarchar(50), @AccessibleLocationFilter nvarchar(max) = '', @AccessibleLocationIsFiltered nvarchar(1) = 'N', @AcCompanyID nvarchar(50), @AcCurrencyID nvarchar(50)
AS
BEGIN
    -- The open lines (ordered less matched) of the customer's documents of this kind, each pointing back at itself
    -- as the match of the line it is imported into.
    SET NOCOUNT ON;
    SELECT 'N' AS Selected, ISNULL(q.MatchQuantity, 0) AS MatchQuantity, d.ItemQuantity - ISNULL(q.MatchQuantity, 0) AS ItemBalanceQuantity, d.AcCusInvoiceDID, d.AcCusInvoiceMID, d.ItemNo, CAST(d.ItemDisplaySeq AS nvarchar(50)) AS ItemDisplaySeq, d.AcCompanyID, d.AcStockID, d.AcStockUOMID, d.ItemUnitPrice, d.ItemQuantity, d.ItemGrossTotal, d.ItemDiscountType, d.ItemDiscountAmount, d.ItemTotalPrice, d.ItemCurrencyRate, d.ItemLocalGrossTotal, d.ItemLocalDiscountAmount, d.ItemLocalTotalPrice, d.ItemRemark1, d.ItemRemark2, d.ItemRemark3, d.AcTaxID, d.ItemIsGSTInclusive, d.ItemGSTPercent, d.ItemUnitPriceInput, d.ItemUnitPriceWithGST, d.ItemUnitPriceWithoutGST, d.ItemGrossTotalWithGST, d.ItemGrossTotalWithoutGST, d.ItemDiscountAmountWithGST, d.ItemDiscountAmountWithoutGST, d.ItemTotalPriceWithGST, d.ItemTotalPriceWithoutGST, d.ItemGSTAmount, d.ItemLocalGSTAmount, d.ItemLocalGrossTotalWithGST, d.ItemLocalGrossTotalWithoutGST, d.ItemLocalDiscountAmountWithGST, d.ItemLocalDiscountAmountWithoutGST, d.ItemLocalTotalPriceWithGST, d.ItemLocalTotalPriceWithoutGST, d.ItemIsCapitalGoods, d.AccountNoItem, d.AccountNoGST, d.AcAccountJobID, d.AcAccountDepartmentID, d.StockDescription1, sc.StockDescription2, CAST(sc.StockUOMRate AS nvarchar(50)) AS StockUOMRate, d.StockBarcode, sc.AcStockBrandID, sc.AcStockCategoryID, sc.AcStockGroupID, sc.AcStockColorID, sc.AcStockSizeID, sc.AcStockUDGroup1ID, sc.AcStockUDGroup2ID, sc.AcStockUDGroup3ID, sc.StockArticleNo, sc.StockISBN, u.AcStockUOMDesc, br.AcStockBrandDesc, ca.AcStockCategoryDesc, gr.AcStockGroupDesc, cl.AcStockColorDesc, sz.AcStockSizeDesc, u1.AcStockUDGroup1Desc, u2.AcStockUDGroup2Desc, u3.AcStockUDGroup3Desc, d.AcTariffID, d.AcEInvoiceItemClassificationID, d.AcEInvoiceItemTaxTypeID, 'Y' AS MatchIsActive, 'AcCusInvoice' AS MatchType, d.AcCusInvoiceMID AS MatchDocumentNo, d.ItemNo AS MatchItemNo
    FROM AcCusInvoiceD d
    JOIN AcCusInvoiceM m ON m.AcCusInvoiceMID = d.AcCusInvoiceMID
    LEFT JOIN Acvw_CusDocumentMatchQuantity q ON q.MatchType = 'AcCusInvoice' AND q.MatchDocumentNo = d.AcCusInvoiceMID AND q.MatchItemNo = d.ItemNo
    LEFT JOIN AcStockCompany sc ON sc.AcStockID = d.AcStockID AND sc.AcStockUOMID = d.AcStockUOMID AND sc.AcCompanyID = m.AcCompanyID
    LEFT JOIN AcStockUOM u ON u.AcStockUOMID = d.AcStockUOMID
    LEFT JOIN AcStockBrand br ON br.AcStockBrandID = sc.AcStockBrandID
    LEFT JOIN AcStockCategory ca ON ca.AcStockCategoryID = sc.AcStockCategoryID
    LEFT JOIN AcStockGroup gr ON gr.AcStockGroupID = sc.AcStockGroupID
    LEFT JOIN AcStockColor cl ON cl.AcStockColorID = sc.AcStockColorID
    LEFT JOIN AcStockSize sz ON sz.AcStockSizeID = sc.AcStockSizeID
    LEFT JOIN AcStockUDGroup1 u1 ON u1.AcStockUDGroup1ID = sc.AcStockUDGroup1ID
    LEFT JOIN AcStockUDGroup2 u2 ON u2.AcStockUDGroup2ID = sc.AcStockUDGroup2ID
    LEFT JOIN AcStockUDGroup3 u3 ON u3.AcStockUDGroup3ID = sc.AcStockUDGroup3ID
    WHERE m.AcCustomerID = @AcCustomerID AND m.AcCompanyID = @AcCompanyID AND ISNULL(m.IsCancel, 'N') <> 'Y'
      AND m.AcCurrencyID = @AcCurrencyID
      AND (@AccessibleLocationIsFiltered <> 'Y' OR CHARINDEX('''' + m.AcLocationID + '''', ISNULL(@AccessibleLocationFilter, '')) > 0)
      AND d.ItemQuantity > ISNULL(q.MatchQuantity, 0)
    ORDER BY m.DocumentDate, d.AcCusInvoiceMID, d.ItemNo;
END
GO

-- ===== Posting =====
CREATE PROCEDURE pfRefreshOutstanding
    @MatchType nvarchar(50), @MatchDocumentNo nvarchar(50)
AS
BEGIN
    -- A quotation or sales order stays outstanding while one of its lines is matched less than ordered.
    SET NOCOUNT ON;
    IF @MatchType = 'AcCusQuotation'
        UPDATE AcCusQuotationM
        SET IsOutstanding = CASE WHEN EXISTS (SELECT 1 FROM AcCusQuotationD d
                LEFT JOIN Acvw_CusDocumentMatchQuantity q ON q.MatchType = @MatchType AND q.MatchDocumentNo = d.AcCusQuotationMID AND q.MatchItemNo = d.ItemNo
                WHERE d.AcCusQuotationMID = @MatchDocumentNo AND d.ItemQuantity > ISNULL(q.MatchQuantity, 0)) THEN 'Y' ELSE 'N' END
        WHERE AcCusQuotationMID = @MatchDocumentNo;
    ELSE IF @MatchType = 'AcCusSalesOrder'
        UPDATE AcCusSalesOrderM
        SET IsOutstanding = CASE WHEN EXISTS (SELECT 1 FROM AcCusSalesOrderD d
                LEFT JOIN Acvw_CusDocumentMatchQuantity q ON q.MatchType = @MatchType AND q.MatchDocumentNo = d.AcCusSalesOrderMID AND q.MatchItemNo = d.ItemNo
                WHERE d.AcCusSalesOrderMID = @MatchDocumentNo AND d.ItemQuantity > ISNULL(q.MatchQuantity, 0)) THEN 'Y' ELSE 'N' END
        WHERE AcCusSalesOrderMID = @MatchDocumentNo;
END
GO
CREATE PROCEDURE pfPostStockMovement
    @DocumentType nvarchar(50), @DocumentNo nvarchar(50)
AS
BEGIN
    -- Moves the balances by the caller's #StockLines (quantity per stock, UOM, location; negative = out), after taking
    -- back what an earlier posting of the same document moved.
    SET NOCOUNT ON;
    UPDATE b SET BalanceQuantity = b.BalanceQuantity - p.Quantity
    FROM AcStockBalanceLocation b JOIN AcStockPosting p ON p.AcStockID = b.AcStockID AND p.AcStockUOMID = b.AcStockUOMID AND p.AcLocationID = b.AcLocationID
    WHERE p.DocumentType = @DocumentType AND p.DocumentNo = @DocumentNo;
    UPDATE b SET BalanceQuantity = b.BalanceQuantity - p.Quantity
    FROM AcStockBalanceCompany b JOIN AcStockPosting p ON p.AcStockID = b.AcStockID AND p.AcStockUOMID = b.AcStockUOMID AND p.AcCompanyID = b.AcCompanyID
    WHERE p.DocumentType = @DocumentType AND p.DocumentNo = @DocumentNo;
    DELETE FROM AcStockPosting WHERE DocumentType = @DocumentType AND DocumentNo = @DocumentNo;

    INSERT INTO AcStockPosting (DocumentType, DocumentNo, AcStockID, AcStockUOMID, AcLocationID, AcCompanyID, Quantity)
    SELECT @DocumentType, @DocumentNo, AcStockID, AcStockUOMID, AcLocationID, AcCompanyID, Quantity FROM #StockLines;
    INSERT INTO AcStockBalanceLocation (AcStockID, AcStockUOMID, AcLocationID, BalanceQuantity)
    SELECT DISTINCT s.AcStockID, s.AcStockUOMID, s.AcLocationID, 0 FROM #StockLines s
    WHERE NOT EXISTS (SELECT 1 FROM AcStockBalanceLocation b WHERE b.AcStockID = s.AcStockID AND b.AcStockUOMID = s.AcStockUOMID AND b.AcLocationID = s.AcLocationID);
    INSERT INTO AcStockBalanceCompany (AcStockID, AcStockUOMID, AcCompanyID, BalanceQuantity)
    SELECT DISTINCT s.AcStockID, s.AcStockUOMID, s.AcCompanyID, 0 FROM #StockLines s
    WHERE NOT EXISTS (SELECT 1 FROM AcStockBalanceCompany b WHERE b.AcStockID = s.AcStockID AND b.AcStockUOMID = s.AcStockUOMID AND b.AcCompanyID = s.AcCompanyID);
    UPDATE b SET BalanceQuantity = b.BalanceQuantity + p.Quantity
    FROM AcStockBalanceLocation b JOIN AcStockPosting p ON p.AcStockID = b.AcStockID AND p.AcStockUOMID = b.AcStockUOMID AND p.AcLocationID = b.AcLocationID
    WHERE p.DocumentType = @DocumentType AND p.DocumentNo = @DocumentNo;
    UPDATE b SET BalanceQuantity = b.BalanceQuantity + p.Quantity
    FROM AcStockBalanceCompany b JOIN AcStockPosting p ON p.AcStockID = b.AcStockID AND p.AcStockUOMID = b.AcStockUOMID AND p.AcCompanyID = b.AcCompanyID
    WHERE p.DocumentType = @DocumentType AND p.DocumentNo = @DocumentNo;
END
GO
CREATE PROCEDURE pfPostCusQuotation
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- A saved quotation is open until later documents match all its lines.
    SET NOCOUNT ON;
    EXEC pfRefreshOutstanding 'AcCusQuotation', @DocumentNumber;
END
GO
CREATE PROCEDURE pfPostCusSalesOrder
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The sales order's own outstanding state, and that of the quotations its lines match.
    SET NOCOUNT ON;
    EXEC pfRefreshOutstanding 'AcCusSalesOrder', @DocumentNumber;
    DECLARE @No nvarchar(50);
    DECLARE @Sources TABLE (MatchDocumentNo nvarchar(50));
    INSERT INTO @Sources SELECT DISTINCT MatchDocumentNo FROM AcCusSalesOrderD WHERE AcCusSalesOrderMID = @DocumentNumber AND MatchType = 'AcCusQuotation';
    WHILE EXISTS (SELECT 1 FROM @Sources)
    BEGIN
        SELECT TOP 1 @No = MatchDocumentNo FROM @Sources;
        EXEC pfRefreshOutstanding 'AcCusQuotation', @No;
        DELETE FROM @Sources WHERE MatchDocumentNo = @No;
    END
END
GO
CREATE PROCEDURE pfPostCusInvoicePostingState
    @DocumentNumber nvarchar(50),
    @State nvarchar(20) = NULL
AS
BEGIN
    -- The stand-in keeps no posting-state flags: the other steps redo their work on each posting.
    SET NOCOUNT ON;
END
GO
CREATE PROCEDURE pfPostCusInvoiceMatching
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Sources TABLE (MatchType nvarchar(50), MatchDocumentNo nvarchar(50));
    INSERT INTO @Sources (MatchType, MatchDocumentNo)
    SELECT DISTINCT MatchType, MatchDocumentNo FROM AcCusInvoiceD WHERE AcCusInvoiceMID = @DocumentNumber AND MatchDocumentNo IS NOT NULL;
    DECLARE @Type nvarchar(50), @No nvarchar(50);
    WHILE EXISTS (SELECT 1 FROM @Sources)
    BEGIN
        SELECT TOP 1 @Type = MatchType, @No = MatchDocumentNo FROM @Sources;
        EXEC pfRefreshOutstanding @Type, @No;
        DELETE FROM @Sources WHERE MatchType = @Type AND MatchDocumentNo = @No;
    END
END
GO
CREATE PROCEDURE pfPostCusInvoiceToStatement
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM AcCusStatementM WHERE DocumentType = 'Customer Invoice' AND DocumentNo = @DocumentNumber;
    DELETE FROM AcCusStatementD WHERE DocumentType = 'Customer Invoice' AND DocumentNo = @DocumentNumber;
    INSERT INTO AcCusStatementM (AcCustomerID, DocumentType, DocumentNo, LocalBalanceAmount, DocumentDate, LocalAmount)
    SELECT AcCustomerID, 'Customer Invoice', AcCusInvoiceMID, ISNULL(DocumentLocalFinalAmount, 0), DocumentDate, ISNULL(DocumentLocalFinalAmount, 0)
    FROM AcCusInvoiceM WHERE AcCusInvoiceMID = @DocumentNumber AND ISNULL(IsCancel, 'N') <> 'Y';
    INSERT INTO AcCusStatementD (DocumentNo, AcCustomerID, AcLocationID, AcCurrencyID, AcCompanyID, DocumentDate, DocumentType, AmountBalance)
    SELECT AcCusInvoiceMID, AcCustomerID, AcLocationID, AcCurrencyID, AcCompanyID, DocumentDate, 'Customer Invoice', ISNULL(DocumentFinalAmount, 0)
    FROM AcCusInvoiceM WHERE AcCusInvoiceMID = @DocumentNumber AND ISNULL(IsCancel, 'N') <> 'Y';
END
GO
CREATE PROCEDURE pfPostCusEInvoiceParties
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The rest of a customer document's e-invoice transaction: the company as supplier, the customer's particulars where the
    -- document has none for the buyer, the tax per tax type, and no fees, charges, prepayment or exemption.
    SET NOCOUNT ON;
    UPDATE t SET
        EInvoiceRegName_Supplier = ISNULL(co.EInvoiceRegName, co.AcCompanyName), EInvoiceRegTIN_Supplier = co.EInvoiceRegTIN, EInvoiceRegNumber_Supplier = co.EInvoiceRegNumber,
        EInvoiceSupplierIsMalaysian = co.EInvoiceIsMalaysian, EInvoiceSupplierRegType = co.EInvoiceRegType, EInvoiceSupplierRegNumber_NRIC = co.EInvoiceRegNumber_NRIC,
        EInvoiceSupplierRegNumber_PASSPORT = co.EInvoiceRegNumber_PASSPORT, EInvoiceSupplierRegNumber_BRN = co.EInvoiceRegNumber_BRN, EInvoiceSupplierRegNumber_ARMY = co.EInvoiceRegNumber_ARMY,
        EInvoiceRegSSTNumber_Supplier = co.EInvoiceRegSSTNumber, EInvoiceRegTourismTaxRegNumber_Supplier = co.EInvoiceRegTourismTaxRegNumber, EInvoiceRegEmail_Supplier = co.EInvoiceRegEmail,
        AcEInvoiceSupplierMSICID_Supplier = co.AcEInvoiceSupplierMSICID, EInvoiceRegBusinessActivityDescription_Supplier = co.EInvoiceRegBusinessActivityDescription,
        EInvoiceAddressLine0_Supplier = co.EInvoiceAddressLine0, EInvoiceAddressLine1_Supplier = co.EInvoiceAddressLine1, EInvoiceAddressLine2_Supplier = co.EInvoiceAddressLine2,
        EInvoiceAddressPostalZone_Supplier = co.EInvoiceAddressPostalZone, EInvoiceAddressCityName_Supplier = co.EInvoiceAddressCityName, AcEInvoiceAddressStateID_Supplier = co.AcEInvoiceAddressStateID,
        AcEInvoiceAddressCountryID_Supplier = co.AcEInvoiceAddressCountryID, EInvoiceRegContactNumber_Supplier = co.EInvoiceRegContactNumber,
        EInvoiceRegName_Buyer = COALESCE(NULLIF(t.EInvoiceRegName_Buyer, ''), c.EInvoiceRegName, c.AcCustomerName), EInvoiceRegTIN_Buyer = COALESCE(NULLIF(t.EInvoiceRegTIN_Buyer, ''), c.EInvoiceRegTIN),
        EInvoiceRegNumber_Buyer = COALESCE(NULLIF(t.EInvoiceRegNumber_Buyer, ''), c.EInvoiceRegNumber), EInvoiceBuyerRegType = COALESCE(NULLIF(t.EInvoiceBuyerRegType, ''), c.EInvoiceRegType),
        EInvoiceBuyerIsMalaysian = COALESCE(NULLIF(t.EInvoiceBuyerIsMalaysian, ''), CASE WHEN c.AcEInvoiceAddressCountryID = 'MYS' THEN 'Y' ELSE 'N' END),
        EInvoiceRegSSTNumber_Buyer = COALESCE(NULLIF(t.EInvoiceRegSSTNumber_Buyer, ''), c.EInvoiceRegSSTNumber), EInvoiceRegEmail_Buyer = COALESCE(NULLIF(t.EInvoiceRegEmail_Buyer, ''), c.EInvoiceRegEmail, c.BillingEmail),
        EInvoiceAddressLine0_Buyer = COALESCE(NULLIF(t.EInvoiceAddressLine0_Buyer, ''), c.EInvoiceAddressLine0, c.BillingAddress1), EInvoiceAddressLine1_Buyer = COALESCE(NULLIF(t.EInvoiceAddressLine1_Buyer, ''), c.EInvoiceAddressLine1),
        EInvoiceAddressLine2_Buyer = COALESCE(NULLIF(t.EInvoiceAddressLine2_Buyer, ''), c.EInvoiceAddressLine2), EInvoiceAddressPostalZone_Buyer = COALESCE(NULLIF(t.EInvoiceAddressPostalZone_Buyer, ''), c.EInvoiceAddressPostalZone),
        EInvoiceAddressCityName_Buyer = COALESCE(NULLIF(t.EInvoiceAddressCityName_Buyer, ''), c.EInvoiceAddressCityName), AcEInvoiceAddressStateID_Buyer = COALESCE(NULLIF(t.AcEInvoiceAddressStateID_Buyer, ''), c.AcEInvoiceAddressStateID),
        AcEInvoiceAddressCountryID_Buyer = COALESCE(NULLIF(t.AcEInvoiceAddressCountryID_Buyer, ''), c.AcEInvoiceAddressCountryID),
        EInvoiceRegContactNumber_Buyer = COALESCE(NULLIF(t.EInvoiceRegContactNumber_Buyer, ''), c.EInvoiceRegContactNumber, c.BillingTel1),
        EInvoiceDocumentTaxAmountPerTaxType = t.EInvoiceTotalTaxAmount, EInvoiceDocumentTotalTaxableAmountPerTaxType = t.EInvoiceTotalExcludingTax, EInvoiceDocumentAmountExemptedFromTax = 0,
        EInvoiceTotalFeeChargeAmount = 0, EInvoicePrePaymentAmount = 0, EInvoiceAdditionalDiscountAmount = 0, EInvoiceAdditionalFeeAmount = 0, EInvoiceOtherChargesAmount = 0,
        IsConsolidatedEInvoice = 'N', EInvoiceIsShippingRecipientApplicable = 'N', EInvoiceIsBillingSameAsShipping = 'Y', EInvoiceOtherChargesIsEnabled = 'N'
    FROM AcEInvoiceTransactionM t JOIN AcCompany co ON co.AcCompanyID = t.AcCompanyID JOIN AcCustomer c ON c.AcCustomerID = t.DocumentCardID
    WHERE t.DocumentNumber = @DocumentNumber;
    UPDATE AcEInvoiceTransactionD SET EInvoiceItemAmountExemptedFromTax = 0, EInvoiceItemDiscountRate = 0, EInvoiceItemFeeChargeRate = 0, EInvoiceItemFeeChargeAmount = 0
    WHERE DocumentNumber = @DocumentNumber;
END
GO
CREATE PROCEDURE pfPostCusInvoiceEInvoice
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The e-invoice transaction of the document: one header per document number, refreshed on each posting, with the
    -- document's buyer, totals and taxes, and each line's quantity, price and amounts.
    SET NOCOUNT ON;
    DELETE FROM AcEInvoiceTransactionD WHERE DocumentNumber = @DocumentNumber;
    DELETE FROM AcEInvoiceTransactionM WHERE DocumentNumber = @DocumentNumber;
    INSERT INTO AcEInvoiceTransactionM (AcEInvoiceTransactionMID, DocumentNumber, AcCompanyID, DocumentType, DocumentDate, YearMonthID, AcLocationID, AcEInvoiceDocumentTypeID, AcEInvoiceDocumentFlowID,
        DocumentSource, DocumentCardID, ReferenceNumber, EInvoiceVersion, EInvoiceDocumentNumber, EInvoiceDate, EInvoiceDateTime, AcEInvoiceCurrencyID, EInvoiceCurrencyRate,
        EInvoiceTotalNetAmount, EInvoiceTotalExcludingTax, EInvoiceTotalIncludingTax, EInvoiceTotalTaxAmount, EInvoiceTotalDiscountValue, EInvoiceRoundingAmount, EInvoiceTotalPayableAmount,
        EInvoiceRegName_Buyer, EInvoiceRegTIN_Buyer, EInvoiceRegNumber_Buyer, EInvoiceBuyerIsMalaysian, EInvoiceBuyerRegType,
        EInvoiceBuyerRegNumber_NRIC, EInvoiceBuyerRegNumber_PASSPORT, EInvoiceBuyerRegNumber_BRN, EInvoiceBuyerRegNumber_ARMY, EInvoiceRegSSTNumber_Buyer, EInvoiceRegEmail_Buyer,
        EInvoiceAddressLine0_Buyer, EInvoiceAddressLine1_Buyer, EInvoiceAddressLine2_Buyer, EInvoiceAddressPostalZone_Buyer, EInvoiceAddressCityName_Buyer, AcEInvoiceAddressStateID_Buyer,
        AcEInvoiceAddressCountryID_Buyer, EInvoiceRegContactNumber_Buyer)
    SELECT AcCusInvoiceMID, AcCusInvoiceMID, AcCompanyID, 'Customer Invoice', DocumentDate, YEAR(DocumentDate) * 100 + MONTH(DocumentDate), AcLocationID, '01', 'Ready to Submit',
        'AR', AcCustomerID, AcCusInvoiceMID, EInvoiceVersion, AcCusInvoiceMID, DocumentDate, ISNULL(EInvoiceDateTime, DocumentDate), AcCurrencyID, ISNULL(CurrencyRate, 1),
        ISNULL(DocumentNetAmount, 0) - ISNULL(DocumentItemGSTAmount, 0), ISNULL(DocumentNetAmount, 0) - ISNULL(DocumentItemGSTAmount, 0), ISNULL(DocumentNetAmount, 0),
        ISNULL(DocumentItemGSTAmount, 0), ISNULL(DocumentDiscountAmount, 0), ISNULL(DocumentCentBalance, 0), ISNULL(DocumentFinalAmount, 0),
        EInvoiceRegName_Buyer, EInvoiceRegTIN_Buyer, EInvoiceRegNumber_Buyer, EInvoiceBuyerIsMalaysian, EInvoiceBuyerRegType,
        EInvoiceBuyerRegNumber_NRIC, EInvoiceBuyerRegNumber_PASSPORT, EInvoiceBuyerRegNumber_BRN, EInvoiceBuyerRegNumber_ARMY, EInvoiceRegSSTNumber_Buyer, EInvoiceRegEmail_Buyer,
        EInvoiceAddressLine0_Buyer, EInvoiceAddressLine1_Buyer, EInvoiceAddressLine2_Buyer, EInvoiceAddressPostalZone_Buyer, EInvoiceAddressCityName_Buyer, AcEInvoiceAddressStateID_Buyer,
        AcEInvoiceAddressCountryID_Buyer, EInvoiceRegContactNumber_Buyer
    FROM AcCusInvoiceM WHERE AcCusInvoiceMID = @DocumentNumber;
    INSERT INTO AcEInvoiceTransactionD (AcEInvoiceTransactionDID, AcEInvoiceTransactionMID, DocumentNumber, DocumentItemNo, YearMonthID, AcCompanyID, AcLocationID, DocumentSource, DocumentType,
        DocumentDate, DocumentCardID, ReferenceNumber, AcEInvoiceItemClassificationID, EInvoiceItemDescription, EInvoiceItemUnitPrice, AcEInvoiceItemTaxTypeID, EInvoiceItemTaxRate,
        EInvoiceItemTaxAmount, EInvoiceItemSubTotal, EInvoiceItemTotalExcludingTax, EInvoiceItemQuantity, EInvoiceItemMeasurement, EInvoiceItemDiscountAmount, EInvoiceItemProductTariffCode)
    SELECT d.AcCusInvoiceDID, d.AcCusInvoiceMID, d.AcCusInvoiceMID, d.ItemNo, t.YearMonthID, t.AcCompanyID, t.AcLocationID, t.DocumentSource, t.DocumentType,
        t.DocumentDate, t.DocumentCardID, t.ReferenceNumber, d.AcEInvoiceItemClassificationID, COALESCE(NULLIF(d.EInvoiceItemDescription, ''), d.StockDescription1, sc.StockDescription1, d.AcStockID), ISNULL(d.ItemUnitPrice, 0), d.AcEInvoiceItemTaxTypeID, ISNULL(d.ItemGSTPercent, 0),
        ISNULL(d.ItemGSTAmount, 0), ISNULL(d.ItemUnitPrice * d.ItemQuantity, 0), COALESCE(d.ItemTotalPriceWithoutGST, d.ItemTotalPrice, 0), ISNULL(d.ItemQuantity, 0), ISNULL(d.EInvoiceItemMeasurement, d.AcStockUOMID), ISNULL(d.ItemDiscountAmount, 0), d.AcTariffID
    FROM AcCusInvoiceD d JOIN AcEInvoiceTransactionM t ON t.AcEInvoiceTransactionMID = d.AcCusInvoiceMID
    LEFT JOIN AcStockCompany sc ON sc.AcStockID = d.AcStockID AND sc.AcStockUOMID = d.AcStockUOMID AND sc.AcCompanyID = d.AcCompanyID
    WHERE d.AcCusInvoiceMID = @DocumentNumber;
    EXEC pfPostCusEInvoiceParties @DocumentNumber;
END
GO
CREATE PROCEDURE pfPostCusInvoiceGST
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The stand-in keeps no tax ledger.
    SET NOCOUNT ON;
END
GO
CREATE PROCEDURE pfPostCusInvoiceAccount
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The stand-in keeps no general ledger.
    SET NOCOUNT ON;
END
GO
CREATE PROCEDURE pfPostCusInvoiceMemberPoint
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The stand-in keeps no member points.
    SET NOCOUNT ON;
END
GO
CREATE PROCEDURE pfPostCusInvoiceStock
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    CREATE TABLE #StockLines (AcStockID nvarchar(50), AcStockUOMID nvarchar(50), AcLocationID nvarchar(50), AcCompanyID nvarchar(50), Quantity decimal(19, 4));
    INSERT INTO #StockLines (AcStockID, AcStockUOMID, AcLocationID, AcCompanyID, Quantity)
    SELECT d.AcStockID, d.AcStockUOMID, m.AcLocationID, m.AcCompanyID, -SUM(d.ItemQuantity)
    FROM AcCusInvoiceD d JOIN AcCusInvoiceM m ON m.AcCusInvoiceMID = d.AcCusInvoiceMID
    WHERE d.AcCusInvoiceMID = @DocumentNumber AND ISNULL(m.IsCancel, 'N') <> 'Y'
    GROUP BY d.AcStockID, d.AcStockUOMID, m.AcLocationID, m.AcCompanyID;
    EXEC pfPostStockMovement 'AcCusInvoice', @DocumentNumber;
    DROP TABLE #StockLines;
END
GO
CREATE PROCEDURE pfPostCusInvoiceStockAutoBOM
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The seed has no bill-of-materials items.
    SET NOCOUNT ON;
END
GO
CREATE PROCEDURE pfPostCusInvoice
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC pfPostCusInvoicePostingState @DocumentNumber, 'RESET';
    EXEC pfPostCusInvoiceMatching @DocumentNumber;
    EXEC pfPostCusInvoiceToStatement @DocumentNumber;
    EXEC pfPostCusInvoiceEInvoice @DocumentNumber;
    EXEC pfPostCusInvoiceGST @DocumentNumber;
    EXEC pfPostCusInvoiceAccount @DocumentNumber;
    EXEC pfPostCusInvoiceMemberPoint @DocumentNumber;
    EXEC pfPostCusInvoiceStock @DocumentNumber;
    EXEC pfPostCusInvoiceStockAutoBOM @DocumentNumber;
END
GO
CREATE PROCEDURE pfPostCusCreditNotePostingState
    @DocumentNumber nvarchar(50),
    @State nvarchar(20) = NULL
AS
BEGIN
    -- The stand-in keeps no posting-state flags: the other steps redo their work on each posting.
    SET NOCOUNT ON;
END
GO
CREATE PROCEDURE pfPostCusCreditNoteMatching
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Sources TABLE (MatchType nvarchar(50), MatchDocumentNo nvarchar(50));
    INSERT INTO @Sources (MatchType, MatchDocumentNo)
    SELECT DISTINCT MatchType, MatchDocumentNo FROM AcCusCreditNoteD WHERE AcCusCreditNoteMID = @DocumentNumber AND MatchDocumentNo IS NOT NULL;
    DECLARE @Type nvarchar(50), @No nvarchar(50);
    WHILE EXISTS (SELECT 1 FROM @Sources)
    BEGIN
        SELECT TOP 1 @Type = MatchType, @No = MatchDocumentNo FROM @Sources;
        EXEC pfRefreshOutstanding @Type, @No;
        DELETE FROM @Sources WHERE MatchType = @Type AND MatchDocumentNo = @No;
    END
END
GO
CREATE PROCEDURE pfPostCusCreditNoteToStatement
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM AcCusStatementM WHERE DocumentType = 'Customer Credit Note' AND DocumentNo = @DocumentNumber;
    DELETE FROM AcCusStatementD WHERE DocumentType = 'Customer Credit Note' AND DocumentNo = @DocumentNumber;
    INSERT INTO AcCusStatementM (AcCustomerID, DocumentType, DocumentNo, LocalBalanceAmount, DocumentDate, LocalAmount)
    SELECT AcCustomerID, 'Customer Credit Note', AcCusCreditNoteMID, -ISNULL(DocumentLocalFinalAmount, 0), DocumentDate, -ISNULL(DocumentLocalFinalAmount, 0)
    FROM AcCusCreditNoteM WHERE AcCusCreditNoteMID = @DocumentNumber AND ISNULL(IsCancel, 'N') <> 'Y';
    INSERT INTO AcCusStatementD (DocumentNo, AcCustomerID, AcLocationID, AcCurrencyID, AcCompanyID, DocumentDate, DocumentType, AmountBalance)
    SELECT AcCusCreditNoteMID, AcCustomerID, AcLocationID, AcCurrencyID, AcCompanyID, DocumentDate, 'Customer Credit Note', -ISNULL(DocumentFinalAmount, 0)
    FROM AcCusCreditNoteM WHERE AcCusCreditNoteMID = @DocumentNumber AND ISNULL(IsCancel, 'N') <> 'Y';
END
GO
CREATE PROCEDURE pfPostCusCreditNoteEInvoice
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The e-invoice transaction of the document: one header per document number, refreshed on each posting, with the
    -- document's buyer, totals and taxes, and each line's quantity, price and amounts.
    SET NOCOUNT ON;
    DELETE FROM AcEInvoiceTransactionD WHERE DocumentNumber = @DocumentNumber;
    DELETE FROM AcEInvoiceTransactionM WHERE DocumentNumber = @DocumentNumber;
    INSERT INTO AcEInvoiceTransactionM (AcEInvoiceTransactionMID, DocumentNumber, AcCompanyID, DocumentType, DocumentDate, YearMonthID, AcLocationID, AcEInvoiceDocumentTypeID, AcEInvoiceDocumentFlowID,
        DocumentSource, DocumentCardID, ReferenceNumber, EInvoiceVersion, EInvoiceDocumentNumber, EInvoiceDate, EInvoiceDateTime, AcEInvoiceCurrencyID, EInvoiceCurrencyRate,
        EInvoiceTotalNetAmount, EInvoiceTotalExcludingTax, EInvoiceTotalIncludingTax, EInvoiceTotalTaxAmount, EInvoiceTotalDiscountValue, EInvoiceRoundingAmount, EInvoiceTotalPayableAmount,
        EInvoiceRegName_Buyer, EInvoiceRegTIN_Buyer, EInvoiceRegNumber_Buyer, EInvoiceBuyerIsMalaysian, EInvoiceBuyerRegType,
        EInvoiceBuyerRegNumber_NRIC, EInvoiceBuyerRegNumber_PASSPORT, EInvoiceBuyerRegNumber_BRN, EInvoiceBuyerRegNumber_ARMY, EInvoiceRegSSTNumber_Buyer, EInvoiceRegEmail_Buyer,
        EInvoiceAddressLine0_Buyer, EInvoiceAddressLine1_Buyer, EInvoiceAddressLine2_Buyer, EInvoiceAddressPostalZone_Buyer, EInvoiceAddressCityName_Buyer, AcEInvoiceAddressStateID_Buyer,
        AcEInvoiceAddressCountryID_Buyer, EInvoiceRegContactNumber_Buyer)
    SELECT AcCusCreditNoteMID, AcCusCreditNoteMID, AcCompanyID, 'Customer Credit Note', DocumentDate, YEAR(DocumentDate) * 100 + MONTH(DocumentDate), AcLocationID, '02', 'Ready to Submit',
        'AR', AcCustomerID, AcCusCreditNoteMID, EInvoiceVersion, AcCusCreditNoteMID, DocumentDate, ISNULL(EInvoiceDateTime, DocumentDate), AcCurrencyID, ISNULL(CurrencyRate, 1),
        ISNULL(DocumentNetAmount, 0) - ISNULL(DocumentItemGSTAmount, 0), ISNULL(DocumentNetAmount, 0) - ISNULL(DocumentItemGSTAmount, 0), ISNULL(DocumentNetAmount, 0),
        ISNULL(DocumentItemGSTAmount, 0), ISNULL(DocumentDiscountAmount, 0), ISNULL(DocumentCentBalance, 0), ISNULL(DocumentFinalAmount, 0),
        EInvoiceRegName_Buyer, EInvoiceRegTIN_Buyer, EInvoiceRegNumber_Buyer, EInvoiceBuyerIsMalaysian, EInvoiceBuyerRegType,
        EInvoiceBuyerRegNumber_NRIC, EInvoiceBuyerRegNumber_PASSPORT, EInvoiceBuyerRegNumber_BRN, EInvoiceBuyerRegNumber_ARMY, EInvoiceRegSSTNumber_Buyer, EInvoiceRegEmail_Buyer,
        EInvoiceAddressLine0_Buyer, EInvoiceAddressLine1_Buyer, EInvoiceAddressLine2_Buyer, EInvoiceAddressPostalZone_Buyer, EInvoiceAddressCityName_Buyer, AcEInvoiceAddressStateID_Buyer,
        AcEInvoiceAddressCountryID_Buyer, EInvoiceRegContactNumber_Buyer
    FROM AcCusCreditNoteM WHERE AcCusCreditNoteMID = @DocumentNumber;
    INSERT INTO AcEInvoiceTransactionD (AcEInvoiceTransactionDID, AcEInvoiceTransactionMID, DocumentNumber, DocumentItemNo, YearMonthID, AcCompanyID, AcLocationID, DocumentSource, DocumentType,
        DocumentDate, DocumentCardID, ReferenceNumber, AcEInvoiceItemClassificationID, EInvoiceItemDescription, EInvoiceItemUnitPrice, AcEInvoiceItemTaxTypeID, EInvoiceItemTaxRate,
        EInvoiceItemTaxAmount, EInvoiceItemSubTotal, EInvoiceItemTotalExcludingTax, EInvoiceItemQuantity, EInvoiceItemMeasurement, EInvoiceItemDiscountAmount, EInvoiceItemProductTariffCode)
    SELECT d.AcCusCreditNoteDID, d.AcCusCreditNoteMID, d.AcCusCreditNoteMID, d.ItemNo, t.YearMonthID, t.AcCompanyID, t.AcLocationID, t.DocumentSource, t.DocumentType,
        t.DocumentDate, t.DocumentCardID, t.ReferenceNumber, d.AcEInvoiceItemClassificationID, COALESCE(NULLIF(d.EInvoiceItemDescription, ''), d.StockDescription1, sc.StockDescription1, d.AcStockID), ISNULL(d.ItemUnitPrice, 0), d.AcEInvoiceItemTaxTypeID, ISNULL(d.ItemGSTPercent, 0),
        ISNULL(d.ItemGSTAmount, 0), ISNULL(d.ItemUnitPrice * d.ItemQuantity, 0), COALESCE(d.ItemTotalPriceWithoutGST, d.ItemTotalPrice, 0), ISNULL(d.ItemQuantity, 0), ISNULL(d.EInvoiceItemMeasurement, d.AcStockUOMID), ISNULL(d.ItemDiscountAmount, 0), d.AcTariffID
    FROM AcCusCreditNoteD d JOIN AcEInvoiceTransactionM t ON t.AcEInvoiceTransactionMID = d.AcCusCreditNoteMID
    LEFT JOIN AcStockCompany sc ON sc.AcStockID = d.AcStockID AND sc.AcStockUOMID = d.AcStockUOMID AND sc.AcCompanyID = d.AcCompanyID
    WHERE d.AcCusCreditNoteMID = @DocumentNumber;
    EXEC pfPostCusEInvoiceParties @DocumentNumber;
END
GO
CREATE PROCEDURE pfPostCusCreditNoteGST
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The stand-in keeps no tax ledger.
    SET NOCOUNT ON;
END
GO
CREATE PROCEDURE pfPostCusCreditNoteAccount
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The stand-in keeps no general ledger.
    SET NOCOUNT ON;
END
GO
CREATE PROCEDURE pfPostCusCreditNoteMemberPoint
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The stand-in keeps no member points.
    SET NOCOUNT ON;
END
GO
CREATE PROCEDURE pfPostCusCreditNoteStock
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    CREATE TABLE #StockLines (AcStockID nvarchar(50), AcStockUOMID nvarchar(50), AcLocationID nvarchar(50), AcCompanyID nvarchar(50), Quantity decimal(19, 4));
    INSERT INTO #StockLines (AcStockID, AcStockUOMID, AcLocationID, AcCompanyID, Quantity)
    SELECT d.AcStockID, d.AcStockUOMID, m.AcLocationID, m.AcCompanyID, SUM(d.ItemQuantity)
    FROM AcCusCreditNoteD d JOIN AcCusCreditNoteM m ON m.AcCusCreditNoteMID = d.AcCusCreditNoteMID
    WHERE d.AcCusCreditNoteMID = @DocumentNumber AND ISNULL(m.IsCancel, 'N') <> 'Y'
    GROUP BY d.AcStockID, d.AcStockUOMID, m.AcLocationID, m.AcCompanyID;
    EXEC pfPostStockMovement 'AcCusCreditNote', @DocumentNumber;
    DROP TABLE #StockLines;
END
GO
CREATE PROCEDURE pfPostCusCreditNoteStockAutoBOM
    @DocumentNumber nvarchar(50)
AS
BEGIN
    -- The seed has no bill-of-materials items.
    SET NOCOUNT ON;
END
GO
CREATE PROCEDURE pfPostCusCreditNote
    @DocumentNumber nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    EXEC pfPostCusCreditNotePostingState @DocumentNumber, 'RESET';
    EXEC pfPostCusCreditNoteMatching @DocumentNumber;
    EXEC pfPostCusCreditNoteToStatement @DocumentNumber;
    EXEC pfPostCusCreditNoteEInvoice @DocumentNumber;
    EXEC pfPostCusCreditNoteGST @DocumentNumber;
    EXEC pfPostCusCreditNoteAccount @DocumentNumber;
    EXEC pfPostCusCreditNoteMemberPoint @DocumentNumber;
    EXEC pfPostCusCreditNoteStock @DocumentNumber;
    EXEC pfPostCusCreditNoteStockAutoBOM @DocumentNumber;
END
GO

-- ===== E-invoice store and tokens =====
CREATE PROCEDURE pfGetAcEInvoiceStoreForEInvoiceProcess
    @AcCompanyID nvarchar(50)
AS
BEGIN
    -- The company's e-invoice store of the project in effect (latest EffectiveDate not after today).
    SET NOCOUNT ON;
    SELECT TOP 1 p.AcEInvoiceProjectMID, p.AcCompanyID, p.EffectiveDate, s.AcEInvoiceStoreID, s.ClientID, s.ClientSecret, s.ClientLoginOption, s.EInvoiceVersion,
           s.APIBaseUrl, s.LoginAsTaxPayerSystemEndpoint, s.LoginAsIntermediarySystemEndpoint, s.GetAllDocumentTypesEndpoint, s.GetDocumentTypeEndpoint,
           s.GetDocumentTypeVersionEndpoint, s.GetNotificationsEndpoint, s.ValidateTaxpayerTINEndpoint, s.SubmitDocumentsEndpoint, s.CancelDocumentEndpoint,
           s.RejectDocumentEndpoint, s.GetRecentDocumentsEndpoint, s.GetSubmissionEndpoint, s.GetDocumentEndpoint, s.GetDocumentDetailsEndpoint,
           s.SearchDocumentsEndpoint, s.InvoicingPortalUrl, s.EInvoiceRegTIN, s.EInvoiceRegType, s.EInvoiceRegNumber, s.EInvoiceRegTIN_IsSoleProprietor,
           s.TaxpayerSoftCertFileAttachment, s.TaxpayerSoftCertFileName, s.TaxpayerSoftCertFilePassword, s.IntermediarySoftCertFileAttachment,
           s.IntermediarySoftCertFileName, s.IntermediarySoftCertFilePassword, s.ClientLoginMethod, s.AccessTokenLoginDateTime, s.AccessTokenOnBehalfOf,
           s.AccessToken, s.AccessTokenExpiresIn, s.AccessTokenExpiresDateTime, s.ClientSecretExpiryDate, s.IntermediarySoftCertEffectiveDate,
           s.IntermediarySoftCertExpirationDate
    FROM AcEInvoiceProjectM p JOIN AcEInvoiceStore s ON s.AcEInvoiceStoreID = p.AcEInvoiceStoreID
    WHERE p.AcCompanyID = @AcCompanyID AND p.EffectiveDate <= GETDATE()
    ORDER BY p.EffectiveDate DESC;
END
GO
CREATE PROCEDURE pfUpdateAcEInvoiceStoreAccessToken
    @AcEInvoiceStoreID nvarchar(50), @AccessToken nvarchar(max), @AccessTokenExpiresIn int, @AccessTokenExpiresDateTime datetime,
    @AccessTokenLoginDateTime datetime, @AccessTokenOnBehalfOf nvarchar(200)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE AcEInvoiceStore
    SET AccessToken = @AccessToken, AccessTokenExpiresIn = @AccessTokenExpiresIn, AccessTokenExpiresDateTime = @AccessTokenExpiresDateTime,
        AccessTokenLoginDateTime = @AccessTokenLoginDateTime, AccessTokenOnBehalfOf = @AccessTokenOnBehalfOf
    WHERE AcEInvoiceStoreID = @AcEInvoiceStoreID;
END
GO
CREATE PROCEDURE pfGetAcEInvoiceClientSecretTokenActiveToken
    @AcEInvoiceStoreID nvarchar(50), @AccessTokenOnBehalfOf nvarchar(200)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 ClientID, ClientSecret, AccessTokenOnBehalfOf, AccessToken, AccessTokenExpiresIn, AccessTokenExpiresDateTime, AccessTokenLoginDateTime
    FROM AcEInvoiceClientSecretToken
    WHERE AcEInvoiceStoreID = @AcEInvoiceStoreID AND AccessTokenOnBehalfOf = @AccessTokenOnBehalfOf AND AccessTokenExpiresDateTime > GETDATE()
    ORDER BY AccessTokenExpiresDateTime DESC;
END
GO
CREATE PROCEDURE pfAcEInvoiceClientSecretTokenAddNewUpdateExists
    @AcEInvoiceStoreID nvarchar(50), @ClientID nvarchar(200), @ClientSecret nvarchar(max), @AccessToken nvarchar(max), @AccessTokenExpiresIn int,
    @AccessTokenExpiresDateTime datetime, @AccessTokenLoginDateTime datetime, @AccessTokenOnBehalfOf nvarchar(200), @AcUserID nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM AcEInvoiceClientSecretToken WHERE AcEInvoiceStoreID = @AcEInvoiceStoreID AND ClientID = @ClientID AND AccessTokenOnBehalfOf = @AccessTokenOnBehalfOf)
        UPDATE AcEInvoiceClientSecretToken
        SET ClientSecret = @ClientSecret, AccessToken = @AccessToken, AccessTokenExpiresIn = @AccessTokenExpiresIn, AccessTokenExpiresDateTime = @AccessTokenExpiresDateTime,
            AccessTokenLoginDateTime = @AccessTokenLoginDateTime, EditBy = @AcUserID, EditDate = GETDATE()
        WHERE AcEInvoiceStoreID = @AcEInvoiceStoreID AND ClientID = @ClientID AND AccessTokenOnBehalfOf = @AccessTokenOnBehalfOf;
    ELSE
        INSERT INTO AcEInvoiceClientSecretToken (AcEInvoiceStoreID, ClientID, ClientSecret, AccessToken, AccessTokenExpiresIn, AccessTokenExpiresDateTime,
            AccessTokenLoginDateTime, AccessTokenOnBehalfOf, CreateBy, CreateDate)
        VALUES (@AcEInvoiceStoreID, @ClientID, @ClientSecret, @AccessToken, @AccessTokenExpiresIn, @AccessTokenExpiresDateTime, @AccessTokenLoginDateTime,
            @AccessTokenOnBehalfOf, @AcUserID, GETDATE());
END
GO
CREATE PROCEDURE pfGetAcEInvoiceClientSecretGroupRandom
    @AcEInvoiceStoreID nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 ClientID, ClientSecret FROM AcEInvoiceClientSecretGroup WHERE AcEInvoiceStoreID = @AcEInvoiceStoreID AND IsActive = 'Y' ORDER BY NEWID();
END
GO
CREATE PROCEDURE pfAcEInvoiceClientSecretGroupAddNewUpdateExists
    @AcEInvoiceStoreID nvarchar(50), @ClientID nvarchar(200), @ClientSecret nvarchar(max), @ClientName nvarchar(200), @ClientSecretExpiryDate nvarchar(30),
    @IsActive nvarchar(1), @AcUserID nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM AcEInvoiceClientSecretGroup WHERE AcEInvoiceStoreID = @AcEInvoiceStoreID AND ClientID = @ClientID)
        UPDATE AcEInvoiceClientSecretGroup
        SET ClientSecret = @ClientSecret, ClientName = @ClientName, ClientSecretExpiryDate = CAST(@ClientSecretExpiryDate AS datetime), IsActive = @IsActive,
            EditBy = @AcUserID, EditDate = GETDATE()
        WHERE AcEInvoiceStoreID = @AcEInvoiceStoreID AND ClientID = @ClientID;
    ELSE
        INSERT INTO AcEInvoiceClientSecretGroup (AcEInvoiceStoreID, ClientID, ClientSecret, ClientName, ClientSecretExpiryDate, IsActive, CreateBy, CreateDate)
        VALUES (@AcEInvoiceStoreID, @ClientID, @ClientSecret, @ClientName, CAST(@ClientSecretExpiryDate AS datetime), @IsActive, @AcUserID, GETDATE());
END
GO
CREATE PROCEDURE pfAcEInvoiceIntermediarySoftCertInfoUpdate
    @AcEInvoiceStoreID nvarchar(50), @ClientID nvarchar(200), @ClientSecret nvarchar(max), @ClientSecretExpiryDate nvarchar(30), @IntermediaryClientID nvarchar(200),
    @IntermediaryClientSecret nvarchar(max), @IntermediarySoftCertFileAttachment varbinary(max), @IntermediarySoftCertFileName nvarchar(200),
    @IntermediarySoftCertFilePassword nvarchar(200), @IntermediarySoftCertEffectiveDate nvarchar(30), @IntermediarySoftCertExpirationDate nvarchar(30),
    @AcUserID nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE AcEInvoiceStore
    SET ClientID = @ClientID, ClientSecret = @ClientSecret, ClientSecretExpiryDate = CAST(@ClientSecretExpiryDate AS datetime),
        IntermediaryClientID = @IntermediaryClientID, IntermediaryClientSecret = @IntermediaryClientSecret,
        IntermediarySoftCertFileAttachment = @IntermediarySoftCertFileAttachment, IntermediarySoftCertFileName = @IntermediarySoftCertFileName,
        IntermediarySoftCertFilePassword = @IntermediarySoftCertFilePassword,
        IntermediarySoftCertEffectiveDate = CAST(@IntermediarySoftCertEffectiveDate AS datetime),
        IntermediarySoftCertExpirationDate = CAST(@IntermediarySoftCertExpirationDate AS datetime), EditBy = @AcUserID, EditDate = GETDATE()
    WHERE AcEInvoiceStoreID = @AcEInvoiceStoreID;
    SELECT @@ROWCOUNT AS UpdatedCount;
END
GO
