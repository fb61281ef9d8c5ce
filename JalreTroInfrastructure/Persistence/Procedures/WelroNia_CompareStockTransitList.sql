-- Sets the connection's stock transit lines dated @StartDate to @EndDate (whole days) against the ERP copy of
-- their document (by PostMID) and line (by ItemNo). One row per line, grouped by document and
-- ordered by ItemNo. ERP_ is the project's side, GalsaRo_ the ERP's; a document never posted comes
-- out with every line missing.
CREATE OR ALTER PROCEDURE WelroNia_CompareStockTransitList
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

    SET @Sql = N'SELECT M.AcWelroNiaStockTransitMID AS DocumentMID, D.AcWelroNiaStockTransitDID AS DocumentDID, M.DocumentDate, D.ItemNo,
            D.AcDYMStockID AS ERP_StockID, ED.AcStockID AS GalsaRo_StockID,
            D.AcDYMUOMID AS ERP_UOM, ED.AcStockUOMID AS GalsaRo_UOM,
            D.Quantity AS ERP_Quantity, ISNULL(ED.ItemQuantity, 0) AS GalsaRo_Quantity,
            D.Quantity - ISNULL(ED.ItemQuantity, 0) AS QuantityDifference,
            CASE WHEN ED.AcStockTransitDID IS NULL OR ED.AcStockID <> D.AcDYMStockID OR ED.AcStockUOMID <> D.AcDYMUOMID THEN N''Y'' ELSE N''N'' END AS IsMissingInGalsaRo,
            CASE WHEN D.Quantity <> ISNULL(ED.ItemQuantity, 0) THEN N''Y'' ELSE N''N'' END AS IsQuantityMismatch
        FROM AcWelroNiaStockTransitM M
        INNER JOIN AcWelroNiaStockTransitD D ON D.AcWelroNiaStockTransitMID = M.AcWelroNiaStockTransitMID
        LEFT JOIN ' + @Erp + N'AcStockTransitM EM ON EM.AcStockTransitMID = M.PostMID AND M.PostDate IS NOT NULL
        LEFT JOIN ' + @Erp + N'AcStockTransitD ED ON ED.AcStockTransitMID = EM.AcStockTransitMID AND ED.ItemNo = D.ItemNo
        WHERE M.AcWelroNiaConnectionID = @ConnectionID
          AND M.DocumentDate >= CAST(@StartDate AS date) AND M.DocumentDate < DATEADD(day, 1, CAST(@EndDate AS date))
        ORDER BY M.DocumentDate, M.AcWelroNiaStockTransitMID, D.ItemNo';
    EXEC sp_executesql @Sql, N'@ConnectionID nvarchar(50), @StartDate datetime, @EndDate datetime',
         @ConnectionID = @ConnectionID, @StartDate = @StartDate, @EndDate = @EndDate;
END
