-- Refreshes the stock cache (AcStocks) of one WelroNia connection from its ERP database: one row per stock, UOM and
-- barcode of the connection's company (only the master barcodes when the settings combine multiple barcodes).
-- New rows are inserted, changed rows updated, rows gone from the ERP deactivated; every row written gets SyncedOn.
-- Also refreshes the connection's stock and UOM masters (AcDYMStock, AcDYMUOM).
-- Returns one row per action and barcode kind with the count. Raises an error when the connection's ERP database does not exist.
CREATE OR ALTER PROCEDURE DYM_SyncStockList
    @ConnectionID nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    CREATE TABLE #Erp (
        AcDYMStockID nvarchar(50), AcDYMUOMID nvarchar(50), StockBarcode nvarchar(50), IsMasterBarcode bit, Description nvarchar(200),
        AcDYMCategoryID nvarchar(50), BalanceQuantity decimal(18, 6), MinQuantity decimal(18, 6), StockCost decimal(18, 6),
        StockPrice1 decimal(18, 6), StockPrice2 decimal(18, 6), StockPrice3 decimal(18, 6), StockPrice4 decimal(18, 6), StockPrice5 decimal(18, 6),
        AcDYMStockBrandID nvarchar(50), AcDYMStockGroupID nvarchar(50), AcDYMStockColorID nvarchar(50), AcDYMStockSizeID nvarchar(50),
        AcDYMStockUDGroup1ID nvarchar(50), AcDYMStockUDGroup1Desc nvarchar(200), AcDYMStockUDGroup2ID nvarchar(50), AcDYMStockUDGroup2Desc nvarchar(200),
        AcDYMStockUDGroup3ID nvarchar(50), AcDYMStockUDGroup3Desc nvarchar(200), StockDepartmentID nvarchar(50), StockDepartmentLevel2ID nvarchar(50),
        StockIsWeightItem nvarchar(1), StockIsBOMItem nvarchar(1), StockISBN nvarchar(50), StockArticleNo nvarchar(50), IsActive bit,
        StockIsConsignIn nvarchar(1), ActionType nvarchar(20));
    DECLARE @Counts TABLE (ActionType nvarchar(20), IsMasterBarcode bit, ItemCount int);

    DECLARE @Erp nvarchar(128), @CompanyID nvarchar(50), @MasterOnly bit = 0;
    SELECT @Erp = c.GalsaroName, @CompanyID = c.AcDYMCompanyID
    FROM AcWelroNiaConnections c
    WHERE c.AcWelroNiaConnectionID = @ConnectionID AND c.Enabled = 1;
    SELECT TOP 1 @MasterOnly = s.IsCombineMultiStockBarcode FROM AcWelroNiaSysSettings s WHERE s.AcWelroNiaConnectionID = @ConnectionID;

    IF @Erp IS NOT NULL AND DB_ID(@Erp) IS NULL
        THROW 50000, N'The ERP database of the WelroNia connection was not found.', 1;
    IF @Erp IS NOT NULL
    BEGIN
        DECLARE @Db nvarchar(300) = QUOTENAME(@Erp) + N'.dbo.';
        DECLARE @Sql nvarchar(max) = N'
INSERT INTO #Erp (AcDYMStockID, AcDYMUOMID, StockBarcode, IsMasterBarcode, Description, AcDYMCategoryID, BalanceQuantity, MinQuantity, StockCost,
    StockPrice1, StockPrice2, StockPrice3, StockPrice4, StockPrice5, AcDYMStockBrandID, AcDYMStockGroupID, AcDYMStockColorID, AcDYMStockSizeID,
    AcDYMStockUDGroup1ID, AcDYMStockUDGroup1Desc, AcDYMStockUDGroup2ID, AcDYMStockUDGroup2Desc, AcDYMStockUDGroup3ID, AcDYMStockUDGroup3Desc,
    StockDepartmentID, StockDepartmentLevel2ID, StockIsWeightItem, StockIsBOMItem, StockISBN, StockArticleNo, IsActive, StockIsConsignIn)
SELECT s.AcStockID, s.AcStockUOMID, b.StockBarcode, CASE WHEN b.IsMasterBarcode = ''Y'' THEN 1 ELSE 0 END, s.StockDescription1, s.AcStockCategoryID,
    ISNULL((SELECT SUM(q.BalanceQuantity) FROM ' + @Db + N'AcStockBalanceCompany q
            WHERE q.AcStockID = s.AcStockID AND q.AcStockUOMID = s.AcStockUOMID AND q.AcCompanyID = s.AcCompanyID), 0),
    ISNULL(s.QuantityMinimumLevel, 0), ISNULL(s.StockCost, 0), ISNULL(s.StockPrice1, 0), ISNULL(s.StockPrice2, 0), ISNULL(s.StockPrice3, 0),
    ISNULL(s.StockPrice4, 0), ISNULL(s.StockPrice5, 0), s.AcStockBrandID, s.AcStockGroupID, s.AcStockColorID, s.AcStockSizeID,
    ISNULL(u1.AcStockUDGroup1ID, ''NA''), ISNULL(u1.AcStockUDGroup1Desc, ''NA''), ISNULL(u2.AcStockUDGroup2ID, ''NA''), ISNULL(u2.AcStockUDGroup2Desc, ''NA''),
    ISNULL(u3.AcStockUDGroup3ID, ''NA''), ISNULL(u3.AcStockUDGroup3Desc, ''NA''),
    ISNULL(d.AcStockDepartmentID, ''NA_LEVEL2''), CASE WHEN d.NodeLevel = 2 THEN d.AcStockDepartmentID ELSE ''NA_LEVEL2'' END,
    s.StockIsWeightItem, s.StockIsBOMItem, s.StockISBN, s.StockArticleNo, CASE WHEN s.StockIsActive = ''Y'' THEN 1 ELSE 0 END, s.StockIsConsignIn
FROM ' + @Db + N'AcStockCompany s
JOIN ' + @Db + N'AcStockBarcode b ON b.AcStockID = s.AcStockID AND b.AcStockUOMID = s.AcStockUOMID
LEFT JOIN ' + @Db + N'AcStockUDGroup1 u1 ON u1.AcStockUDGroup1ID = s.AcStockUDGroup1ID
LEFT JOIN ' + @Db + N'AcStockUDGroup2 u2 ON u2.AcStockUDGroup2ID = s.AcStockUDGroup2ID
LEFT JOIN ' + @Db + N'AcStockUDGroup3 u3 ON u3.AcStockUDGroup3ID = s.AcStockUDGroup3ID
LEFT JOIN ' + @Db + N'AcStockDepartment d ON d.AcStockDepartmentID = s.AcStockDepartmentID
WHERE s.AcCompanyID = @CompanyID AND (@MasterOnly = 0 OR b.IsMasterBarcode = ''Y'');';
        EXEC sp_executesql @Sql, N'@CompanyID nvarchar(50), @MasterOnly bit', @CompanyID = @CompanyID, @MasterOnly = @MasterOnly;

        UPDATE e SET ActionType = 'INSERT'
        FROM #Erp e
        WHERE NOT EXISTS (SELECT 1 FROM AcStocks t WHERE t.AcWelroNiaConnectionID = @ConnectionID AND t.AcDYMStockID = e.AcDYMStockID
                          AND t.AcDYMUOMID = e.AcDYMUOMID AND t.StockBarcode = e.StockBarcode);
        UPDATE e SET ActionType = 'UPDATE'
        FROM #Erp e
        JOIN AcStocks t ON t.AcWelroNiaConnectionID = @ConnectionID AND t.AcDYMStockID = e.AcDYMStockID AND t.AcDYMUOMID = e.AcDYMUOMID AND t.StockBarcode = e.StockBarcode
        WHERE e.ActionType IS NULL
          AND (t.IsMasterBarcode <> e.IsMasterBarcode OR t.IsActive <> e.IsActive OR t.BalanceQuantity <> e.BalanceQuantity OR t.MinQuantity <> e.MinQuantity
               OR t.StockCost <> e.StockCost OR t.StockPrice1 <> e.StockPrice1 OR t.StockPrice2 <> e.StockPrice2 OR t.StockPrice3 <> e.StockPrice3
               OR t.StockPrice4 <> e.StockPrice4 OR t.StockPrice5 <> e.StockPrice5
               OR ISNULL(t.Description, '') <> ISNULL(e.Description, '') OR ISNULL(t.AcDYMCategoryID, '') <> ISNULL(e.AcDYMCategoryID, '')
               OR ISNULL(t.AcDYMStockBrandID, '') <> ISNULL(e.AcDYMStockBrandID, '') OR ISNULL(t.AcDYMStockGroupID, '') <> ISNULL(e.AcDYMStockGroupID, '')
               OR ISNULL(t.AcDYMStockColorID, '') <> ISNULL(e.AcDYMStockColorID, '') OR ISNULL(t.AcDYMStockSizeID, '') <> ISNULL(e.AcDYMStockSizeID, '')
               OR t.AcDYMStockUDGroup1ID <> e.AcDYMStockUDGroup1ID OR t.AcDYMStockUDGroup1Desc <> e.AcDYMStockUDGroup1Desc
               OR t.AcDYMStockUDGroup2ID <> e.AcDYMStockUDGroup2ID OR t.AcDYMStockUDGroup2Desc <> e.AcDYMStockUDGroup2Desc
               OR t.AcDYMStockUDGroup3ID <> e.AcDYMStockUDGroup3ID OR t.AcDYMStockUDGroup3Desc <> e.AcDYMStockUDGroup3Desc
               OR ISNULL(t.StockDepartmentID, '') <> e.StockDepartmentID OR ISNULL(t.StockDepartmentLevel2ID, '') <> e.StockDepartmentLevel2ID
               OR ISNULL(t.StockIsWeightItem, '') <> ISNULL(e.StockIsWeightItem, '') OR ISNULL(t.StockIsBOMItem, '') <> ISNULL(e.StockIsBOMItem, '')
               OR ISNULL(t.StockISBN, '') <> ISNULL(e.StockISBN, '') OR ISNULL(t.StockArticleNo, '') <> ISNULL(e.StockArticleNo, '')
               OR ISNULL(t.StockIsConsignIn, '') <> ISNULL(e.StockIsConsignIn, ''));

        UPDATE t
        SET IsMasterBarcode = e.IsMasterBarcode, Description = ISNULL(e.Description, ''), AcDYMCategoryID = ISNULL(e.AcDYMCategoryID, ''),
            BalanceQuantity = e.BalanceQuantity, MinQuantity = e.MinQuantity, StockCost = e.StockCost, StockPrice1 = e.StockPrice1,
            StockPrice2 = e.StockPrice2, StockPrice3 = e.StockPrice3, StockPrice4 = e.StockPrice4, StockPrice5 = e.StockPrice5,
            AcDYMStockBrandID = e.AcDYMStockBrandID, AcDYMStockGroupID = e.AcDYMStockGroupID, AcDYMStockColorID = e.AcDYMStockColorID,
            AcDYMStockSizeID = e.AcDYMStockSizeID, AcDYMStockUDGroup1ID = e.AcDYMStockUDGroup1ID, AcDYMStockUDGroup1Desc = e.AcDYMStockUDGroup1Desc,
            AcDYMStockUDGroup2ID = e.AcDYMStockUDGroup2ID, AcDYMStockUDGroup2Desc = e.AcDYMStockUDGroup2Desc, AcDYMStockUDGroup3ID = e.AcDYMStockUDGroup3ID,
            AcDYMStockUDGroup3Desc = e.AcDYMStockUDGroup3Desc, StockDepartmentID = e.StockDepartmentID, StockDepartmentLevel2ID = e.StockDepartmentLevel2ID,
            StockIsWeightItem = e.StockIsWeightItem, StockIsBOMItem = e.StockIsBOMItem, StockISBN = e.StockISBN, StockArticleNo = e.StockArticleNo,
            IsActive = e.IsActive, StockIsConsignIn = e.StockIsConsignIn, SyncedBy = 'DYM_SyncStockList', SyncedOn = GETUTCDATE()
        FROM AcStocks t
        JOIN #Erp e ON t.AcDYMStockID = e.AcDYMStockID AND t.AcDYMUOMID = e.AcDYMUOMID AND t.StockBarcode = e.StockBarcode
        WHERE t.AcWelroNiaConnectionID = @ConnectionID AND e.ActionType = 'UPDATE';

        INSERT INTO AcStocks (AcWelroNiaConnectionID, AcDYMStockID, AcDYMUOMID, StockBarcode, IsMasterBarcode, Description, AcDYMCategoryID,
            BalanceQuantity, MinQuantity, StockCost, StockPrice1, StockPrice2, StockPrice3, StockPrice4, StockPrice5, AcDYMStockBrandID,
            AcDYMStockGroupID, AcDYMStockColorID, AcDYMStockSizeID, AcDYMStockUDGroup1ID, AcDYMStockUDGroup1Desc, AcDYMStockUDGroup2ID,
            AcDYMStockUDGroup2Desc, AcDYMStockUDGroup3ID, AcDYMStockUDGroup3Desc, StockDepartmentID, StockDepartmentLevel2ID, StockIsWeightItem,
            StockIsBOMItem, StockISBN, StockArticleNo, IsActive, StockIsConsignIn, SyncedBy, SyncedOn, ConcurrencyStamp)
        SELECT @ConnectionID, e.AcDYMStockID, e.AcDYMUOMID, e.StockBarcode, e.IsMasterBarcode, ISNULL(e.Description, ''), ISNULL(e.AcDYMCategoryID, ''),
            e.BalanceQuantity, e.MinQuantity, e.StockCost, e.StockPrice1, e.StockPrice2, e.StockPrice3, e.StockPrice4, e.StockPrice5, e.AcDYMStockBrandID,
            e.AcDYMStockGroupID, e.AcDYMStockColorID, e.AcDYMStockSizeID, e.AcDYMStockUDGroup1ID, e.AcDYMStockUDGroup1Desc, e.AcDYMStockUDGroup2ID,
            e.AcDYMStockUDGroup2Desc, e.AcDYMStockUDGroup3ID, e.AcDYMStockUDGroup3Desc, e.StockDepartmentID, e.StockDepartmentLevel2ID, e.StockIsWeightItem,
            e.StockIsBOMItem, e.StockISBN, e.StockArticleNo, e.IsActive, e.StockIsConsignIn, 'DYM_SyncStockList', GETUTCDATE(), CAST(NEWID() AS nvarchar(36))
        FROM #Erp e
        WHERE e.ActionType = 'INSERT';

        INSERT INTO @Counts (ActionType, IsMasterBarcode, ItemCount)
        SELECT ActionType, IsMasterBarcode, COUNT(*) FROM #Erp WHERE ActionType IS NOT NULL GROUP BY ActionType, IsMasterBarcode;

        -- Items no longer in the ERP stay, inactive, so a dated download sees them go.
        UPDATE t SET IsActive = 0, SyncedBy = 'DYM_SyncStockList', SyncedOn = GETUTCDATE()
        FROM AcStocks t
        WHERE t.AcWelroNiaConnectionID = @ConnectionID AND t.IsActive = 1
          AND NOT EXISTS (SELECT 1 FROM #Erp e WHERE e.AcDYMStockID = t.AcDYMStockID AND e.AcDYMUOMID = t.AcDYMUOMID AND e.StockBarcode = t.StockBarcode);
        DECLARE @Gone int = @@ROWCOUNT;
        IF @Gone > 0
            INSERT INTO @Counts (ActionType, IsMasterBarcode, ItemCount) VALUES ('DEACTIVATE', 0, @Gone);

        -- The stock and UOM masters the uploads check IDs against (AcDYMMasters.sql): the company's stocks, the ERP's UOMs.
        DELETE FROM AcDYMStock WHERE AcWelroNiaConnectionID = @ConnectionID;
        INSERT INTO AcDYMStock (AcWelroNiaConnectionID, AcDYMStockID, AcDYMStockCode)
        SELECT DISTINCT @ConnectionID, e.AcDYMStockID, e.AcDYMStockID FROM #Erp e;
        DELETE FROM AcDYMUOM WHERE AcWelroNiaConnectionID = @ConnectionID;
        SET @Sql = N'
INSERT INTO AcDYMUOM (AcWelroNiaConnectionID, AcDYMUOMID, AcDYMUOMCode)
SELECT @ConnectionID, u.AcStockUOMID, u.AcStockUOMID FROM ' + @Db + N'AcStockUOM u;';
        EXEC sp_executesql @Sql, N'@ConnectionID nvarchar(50)', @ConnectionID = @ConnectionID;
    END

    DROP TABLE #Erp;
    SELECT ActionType, IsMasterBarcode, ItemCount FROM @Counts ORDER BY ActionType, IsMasterBarcode DESC;
END
