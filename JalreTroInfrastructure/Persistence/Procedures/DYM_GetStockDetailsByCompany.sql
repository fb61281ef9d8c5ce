CREATE OR ALTER PROCEDURE DYM_GetStockDetailsByCompany
    @ConnectionID nvarchar(50),
    @AcStockID nvarchar(50),
    @AcStockUOMID nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON;

    -- The connection row names the ERP database (GalsaroName, the Initial Catalog/Database of its
    -- configuration's connection string, stored at setup) and the ERP company of the connection.
    DECLARE @Db nvarchar(128), @CompanyID nvarchar(50);
    SELECT @Db = GalsaroName, @CompanyID = AcDYMCompanyID
    FROM AcWelroNiaConnections
    WHERE AcWelroNiaConnectionID = @ConnectionID;
    IF @Db IS NULL OR @Db = N''
        THROW 50000, N'The WelroNia connection was not found.', 1;

    DECLARE @E nvarchar(300) = QUOTENAME(@Db) + N'.dbo.';

    -- One stock and UOM of the company with its company balance, costs and prices.
    DECLARE @sql nvarchar(max) = N'
SELECT sc.AcStockID, sc.AcStockUOMID, sc.StockBarcode, sc.StockDescription1, sc.StockImage, sc.StockISBN,
       CAST(ISNULL(bc.BalanceQuantity, 0) AS decimal(19, 4)) AS BalanceQuantity,
       CAST(ISNULL(sc.StockCost, 0) AS decimal(19, 4)) AS StockCost,
       CAST(ISNULL(sc.StockReferenceCost, 0) AS decimal(19, 4)) AS StockReferenceCost,
       CAST(ISNULL(sc.StockPrice1, 0) AS decimal(19, 4)) AS StockPrice1, CAST(ISNULL(sc.StockPrice2, 0) AS decimal(19, 4)) AS StockPrice2,
       CAST(ISNULL(sc.StockPrice3, 0) AS decimal(19, 4)) AS StockPrice3, CAST(ISNULL(sc.StockPrice4, 0) AS decimal(19, 4)) AS StockPrice4,
       CAST(ISNULL(sc.StockPrice5, 0) AS decimal(19, 4)) AS StockPrice5,
       CAST(CASE WHEN sc.StockIsActive = ''Y'' THEN 1 ELSE 0 END AS bit) AS IsActive,
       CAST(CASE WHEN sc.StockIsConsignIn = ''Y'' THEN 1 ELSE 0 END AS bit) AS IsConsignIn
FROM ' + @E + N'AcStockCompany sc
LEFT JOIN ' + @E + N'AcStockBalanceCompany bc ON bc.AcStockID = sc.AcStockID AND bc.AcStockUOMID = sc.AcStockUOMID AND bc.AcCompanyID = sc.AcCompanyID
WHERE sc.AcCompanyID = @CompanyID AND sc.AcStockID = @AcStockID AND sc.AcStockUOMID = @AcStockUOMID';
    EXEC sp_executesql @sql, N'@CompanyID nvarchar(50), @AcStockID nvarchar(50), @AcStockUOMID nvarchar(50)',
        @CompanyID = @CompanyID, @AcStockID = @AcStockID, @AcStockUOMID = @AcStockUOMID;
END
