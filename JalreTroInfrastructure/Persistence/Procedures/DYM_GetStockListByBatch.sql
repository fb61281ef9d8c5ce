CREATE OR ALTER PROCEDURE DYM_GetStockListByBatch
    @ConnectionID nvarchar(50),
    @AcLocationID nvarchar(50),
    @PageNumber int,
    @PageSize int,
    @Keyword nvarchar(200),
    @KeywordType nvarchar(50)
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

    -- One row per barcode of the company's stock (master barcode first, then sub barcodes), with
    -- the company balance and the balance at the location, one page at a time. Pages count from 1
    -- (0 is the first page too); a page size under 1 gives every row. The keyword is searched in
    -- the field KeywordType names (BARCODE, STOCKID or DESCRIPTION), or in all three.
    DECLARE @Offset int = 0, @Fetch int = 2147483647;
    IF @PageSize >= 1
    BEGIN
        SET @Fetch = @PageSize;
        IF @PageNumber > 1 SET @Offset = (@PageNumber - 1) * @PageSize;
    END
    DECLARE @Like nvarchar(202) = N'%' + ISNULL(@Keyword, N'') + N'%';
    DECLARE @Type nvarchar(50) = UPPER(ISNULL(@KeywordType, N''));
    DECLARE @sql nvarchar(max) = N'
SELECT sc.AcStockID, sc.AcStockUOMID, s.StockBarcode, sc.StockDescription1, sc.StockArticleNo, sc.StockISBN,
       sc.AcStockBrandID, sc.AcStockCategoryID, sc.AcStockGroupID, sc.AcStockColorID, sc.AcStockSizeID,
       sc.AcStockUDGroup1ID, sc.AcStockUDGroup2ID, sc.AcStockUDGroup3ID, sc.AcStockDepartmentID,
       sc.AcCompanyID, @LocationID AS AcLocationID, s.IsMasterBarcode,
       CAST(ISNULL(sc.StockCost, 0) AS decimal(19, 4)) AS StockCost,
       CAST(ISNULL(sc.StockReferenceCost, 0) AS decimal(19, 4)) AS StockReferenceCost,
       CAST(ISNULL(sc.StockPrice1, 0) AS decimal(19, 4)) AS StockPrice1, CAST(ISNULL(sc.StockPrice2, 0) AS decimal(19, 4)) AS StockPrice2,
       CAST(ISNULL(sc.StockPrice3, 0) AS decimal(19, 4)) AS StockPrice3, CAST(ISNULL(sc.StockPrice4, 0) AS decimal(19, 4)) AS StockPrice4,
       CAST(ISNULL(sc.StockPrice5, 0) AS decimal(19, 4)) AS StockPrice5,
       CAST(ISNULL(sc.StockPOSPrice, 0) AS decimal(19, 4)) AS StockPOSPrice,
       CAST(ISNULL(bc.BalanceQuantity, 0) AS decimal(19, 4)) AS BalanceQuantity,
       CAST(ISNULL(bl.BalanceQuantity, 0) AS decimal(19, 4)) AS BalanceQuantityLocation
FROM ' + @E + N'AcStockCompany sc
JOIN (SELECT b.AcStockID, b.AcStockUOMID, b.StockBarcode,
             CAST(CASE WHEN b.IsMasterBarcode = ''Y'' THEN 1 ELSE 0 END AS bit) AS IsMasterBarcode
      FROM ' + @E + N'AcStockBarcode b
      UNION ALL
      SELECT x.AcStockID, x.AcStockUOMID, x.StockBarcode, CAST(1 AS bit)
      FROM ' + @E + N'AcStockCompany x
      WHERE x.AcCompanyID = @CompanyID AND ISNULL(x.StockBarcode, N'''') <> N''''
        AND NOT EXISTS (SELECT 1 FROM ' + @E + N'AcStockBarcode y
                        WHERE y.AcStockID = x.AcStockID AND y.AcStockUOMID = x.AcStockUOMID AND y.StockBarcode = x.StockBarcode)) s ON s.AcStockID = sc.AcStockID AND s.AcStockUOMID = sc.AcStockUOMID
LEFT JOIN ' + @E + N'AcStockBalanceCompany bc ON bc.AcStockID = sc.AcStockID AND bc.AcStockUOMID = sc.AcStockUOMID AND bc.AcCompanyID = sc.AcCompanyID
LEFT JOIN ' + @E + N'AcStockBalanceLocation bl ON bl.AcStockID = sc.AcStockID AND bl.AcStockUOMID = sc.AcStockUOMID AND bl.AcLocationID = @LocationID
WHERE sc.AcCompanyID = @CompanyID
  AND (@Keyword IS NULL OR @Keyword = N''''
       OR (@Type = N''BARCODE'' AND s.StockBarcode LIKE @Like)
       OR (@Type = N''STOCKID'' AND sc.AcStockID LIKE @Like)
       OR (@Type = N''DESCRIPTION'' AND sc.StockDescription1 LIKE @Like)
       OR (@Type NOT IN (N''BARCODE'', N''STOCKID'', N''DESCRIPTION'')
           AND (s.StockBarcode LIKE @Like OR sc.AcStockID LIKE @Like OR sc.StockDescription1 LIKE @Like)))
ORDER BY sc.AcStockID, sc.AcStockUOMID, s.IsMasterBarcode DESC, s.StockBarcode
OFFSET @Offset ROWS FETCH NEXT @Fetch ROWS ONLY';
    EXEC sp_executesql @sql,
        N'@CompanyID nvarchar(50), @LocationID nvarchar(50), @Keyword nvarchar(200), @Like nvarchar(202), @Type nvarchar(50), @Offset int, @Fetch int',
        @CompanyID = @CompanyID, @LocationID = @AcLocationID, @Keyword = @Keyword, @Like = @Like, @Type = @Type,
        @Offset = @Offset, @Fetch = @Fetch;
END
