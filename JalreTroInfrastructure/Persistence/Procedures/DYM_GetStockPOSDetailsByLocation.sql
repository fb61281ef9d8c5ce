CREATE OR ALTER PROCEDURE DYM_GetStockPOSDetailsByLocation
    @ConnectionID nvarchar(50),
    @LocationID nvarchar(50),
    @Barcode nvarchar(100)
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
    -- The stock and UOM the barcode (master or sub barcode) stands for in the company, with its
    -- balance at the location and the promotion running there today, if any.
    DECLARE @sql nvarchar(max) = N'
SELECT TOP (1) sc.AcStockID, sc.AcStockUOMID, @Barcode AS StockBarcode, sc.StockDescription1, sc.StockImage,
       CAST(ISNULL(bl.BalanceQuantity, 0) AS decimal(19, 4)) AS BalanceQuantity,
       CAST(ISNULL(sc.StockCost, 0) AS decimal(19, 4)) AS StockCost,
       CAST(ISNULL(sc.StockPrice1, 0) AS decimal(19, 4)) AS StockPrice1, CAST(ISNULL(sc.StockPrice2, 0) AS decimal(19, 4)) AS StockPrice2,
       CAST(ISNULL(sc.StockPrice3, 0) AS decimal(19, 4)) AS StockPrice3, CAST(ISNULL(sc.StockPrice4, 0) AS decimal(19, 4)) AS StockPrice4,
       CAST(ISNULL(sc.StockPrice5, 0) AS decimal(19, 4)) AS StockPrice5,
       CAST(ISNULL(sc.StockPOSPrice, 0) AS decimal(19, 4)) AS StockPOSPrice,
       CAST(ISNULL(p.StockPOSPromoPrice, ISNULL(sc.StockPOSPrice, 0)) AS decimal(19, 4)) AS StockPOSPromoPrice,
       CAST(ISNULL(p.StockPOSPromoMemberPrice, ISNULL(sc.StockPOSPrice, 0)) AS decimal(19, 4)) AS StockPOSPromoMemberPrice,
       CAST(ISNULL(p.StockDiscountAmount, 0) AS decimal(19, 4)) AS StockDiscountAmount,
       CAST(ISNULL(p.StockDiscountAmountForMember, 0) AS decimal(19, 4)) AS StockDiscountAmountForMember,
       CAST(CASE WHEN p.AcStockID IS NULL THEN 0 ELSE 1 END AS bit) AS HasPromo, p.PromoStartDate, p.PromoEndDate,
       CAST(CASE WHEN sc.StockIsActive = ''Y'' THEN 1 ELSE 0 END AS bit) AS IsActive
FROM ' + @E + N'AcStockCompany sc
LEFT JOIN ' + @E + N'AcStockBalanceLocation bl ON bl.AcStockID = sc.AcStockID AND bl.AcStockUOMID = sc.AcStockUOMID AND bl.AcLocationID = @LocationID
LEFT JOIN ' + @E + N'AcStockPromotion p ON p.AcStockID = sc.AcStockID AND p.AcStockUOMID = sc.AcStockUOMID AND p.AcLocationID = @LocationID
      AND GETDATE() BETWEEN p.PromoStartDate AND p.PromoEndDate
WHERE sc.AcCompanyID = @CompanyID
  AND (sc.StockBarcode = @Barcode
       OR EXISTS (SELECT 1 FROM ' + @E + N'AcStockBarcode b
                  WHERE b.AcStockID = sc.AcStockID AND b.AcStockUOMID = sc.AcStockUOMID AND b.StockBarcode = @Barcode))
ORDER BY sc.AcStockID, sc.AcStockUOMID';
    EXEC sp_executesql @sql, N'@CompanyID nvarchar(50), @Barcode nvarchar(100), @LocationID nvarchar(50)',
        @CompanyID = @CompanyID, @Barcode = @Barcode, @LocationID = @LocationID;
END
