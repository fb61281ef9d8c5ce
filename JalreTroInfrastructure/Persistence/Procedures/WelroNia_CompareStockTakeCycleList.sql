-- Sets the connection's stock-take cycle lines dated @StartDate to @EndDate (whole days) against the ERP copy of
-- their document (by PostMID) and line (by its ID). One row per line, grouped by document and
-- ordered by ItemNo. ERP_ is the project's side, GalsaRo_ the ERP's; a document never posted comes
-- out with every line missing.
-- DocumentMID is the cycle, DocumentDID the count line; the date is that of the line's count document.
CREATE OR ALTER PROCEDURE WelroNia_CompareStockTakeCycleList
    @ConnectionID nvarchar(50),
    @StartDate datetime,
    @EndDate datetime
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Db nvarchar(128), @Erp nvarchar(200), @Sql nvarchar(max);
    SELECT @Db = GalsaroName FROM AcWelroNiaConnections WHERE AcWelroNiaConnectionID = @ConnectionID;
    IF @Db IS NULL
        THROW 50002, N'The WelroNia connection is not found.', 1;
    SET @Erp = QUOTENAME(@Db) + N'.dbo.';

    SET @Sql = N'SELECT M.AcWelroNiaStockTakeCycleID AS DocumentMID, D.AcWelroNiaStockTakeCycleDID AS DocumentDID, CM.DocumentDate, D.ItemNo,
            D.AcDYMStockID AS ERP_StockID, ED.AcStockID AS GalsaRo_StockID,
            D.AcDYMUOMID AS ERP_UOM, ED.AcStockUOMID AS GalsaRo_UOM,
            D.Quantity AS ERP_Quantity, ISNULL(ED.ItemQuantity, 0) AS GalsaRo_Quantity,
            D.Quantity - ISNULL(ED.ItemQuantity, 0) AS QuantityDifference,
            CASE WHEN ED.AcStockTakeDID IS NULL OR ED.AcStockID <> D.AcDYMStockID OR ED.AcStockUOMID <> D.AcDYMUOMID THEN N''Y'' ELSE N''N'' END AS IsMissingInGalsaRo,
            CASE WHEN D.Quantity <> ISNULL(ED.ItemQuantity, 0) THEN N''Y'' ELSE N''N'' END AS IsQuantityMismatch
        FROM AcWelroNiaStockTakeCycle M
        INNER JOIN AcWelroNiaStockTakeCycleM CM ON CM.AcWelroNiaStockTakeCycleID = M.AcWelroNiaStockTakeCycleID
        INNER JOIN AcWelroNiaStockTakeCycleD D ON D.AcWelroNiaStockTakeCycleMID = CM.AcWelroNiaStockTakeCycleMID
        LEFT JOIN ' + @Erp + N'AcStockTakeM EM ON EM.AcStockTakeMID = M.PostMID AND M.PostDate IS NOT NULL
        LEFT JOIN ' + @Erp + N'AcStockTakeD ED ON ED.AcStockTakeMID = EM.AcStockTakeMID AND ED.AcStockTakeDID = D.AcWelroNiaStockTakeCycleDID
        WHERE M.AcWelroNiaConnectionID = @ConnectionID
          AND CM.DocumentDate >= CAST(@StartDate AS date) AND CM.DocumentDate < DATEADD(day, 1, CAST(@EndDate AS date))
        ORDER BY M.AcWelroNiaStockTakeCycleID, CM.DocumentDate, CM.AcWelroNiaStockTakeCycleMID, D.ItemNo';
    EXEC sp_executesql @Sql, N'@ConnectionID nvarchar(50), @StartDate datetime, @EndDate datetime',
         @ConnectionID = @ConnectionID, @StartDate = @StartDate, @EndDate = @EndDate;
END
