-- Sets the connection's stock list as the terminal's stock inquiry shows it (the project's stock
-- cache AcStocks, refreshed @StartDate to @EndDate, whole days) against the ERP's company balance of
-- each stock and UOM. One row per stock and UOM, grouped by stock: DocumentMID is the stock,
-- DocumentDID the stock and UOM, DocumentDate the refresh time. ERP_ is the project's side, GalsaRo_
-- the ERP's.
CREATE OR ALTER PROCEDURE WelroNia_CompareStockInquiryList
    @ConnectionID nvarchar(50),
    @StartDate datetime,
    @EndDate datetime
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Db nvarchar(128), @CompanyID nvarchar(50), @Erp nvarchar(200), @Sql nvarchar(max);
    SELECT @Db = GalsaroName, @CompanyID = AcDYMCompanyID FROM AcWelroNiaConnections WHERE AcWelroNiaConnectionID = @ConnectionID;
    IF @Db IS NULL
        THROW 50002, N'The WelroNia connection is not found.', 1;
    SET @Erp = QUOTENAME(@Db) + N'.dbo.';

    SET @Sql = N'SELECT S.AcDYMStockID AS DocumentMID, S.AcDYMStockID + N''/'' + S.AcDYMUOMID AS DocumentDID, S.SyncedOn AS DocumentDate,
            CAST(ROW_NUMBER() OVER (PARTITION BY S.AcDYMStockID ORDER BY S.AcDYMUOMID) AS int) AS ItemNo,
            S.AcDYMStockID AS ERP_StockID, B.AcStockID AS GalsaRo_StockID, S.AcDYMUOMID AS ERP_UOM, B.AcStockUOMID AS GalsaRo_UOM,
            S.BalanceQuantity AS ERP_Quantity, ISNULL(B.BalanceQuantity, 0) AS GalsaRo_Quantity,
            S.BalanceQuantity - ISNULL(B.BalanceQuantity, 0) AS QuantityDifference,
            CASE WHEN B.AcStockID IS NULL THEN N''Y'' ELSE N''N'' END AS IsMissingInGalsaRo,
            CASE WHEN S.BalanceQuantity <> ISNULL(B.BalanceQuantity, 0) THEN N''Y'' ELSE N''N'' END AS IsQuantityMismatch
        FROM (SELECT AcDYMStockID, AcDYMUOMID, MAX(SyncedOn) AS SyncedOn, MAX(BalanceQuantity) AS BalanceQuantity
              FROM AcStocks
              WHERE AcWelroNiaConnectionID = @ConnectionID
                AND SyncedOn >= CAST(@StartDate AS date) AND SyncedOn < DATEADD(day, 1, CAST(@EndDate AS date))
              GROUP BY AcDYMStockID, AcDYMUOMID) S
        LEFT JOIN ' + @Erp + N'AcStockBalanceCompany B ON B.AcStockID = S.AcDYMStockID AND B.AcStockUOMID = S.AcDYMUOMID AND B.AcCompanyID = @CompanyID
        ORDER BY S.AcDYMStockID, S.AcDYMUOMID';
    EXEC sp_executesql @Sql, N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @StartDate datetime, @EndDate datetime',
         @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @StartDate = @StartDate, @EndDate = @EndDate;
END
