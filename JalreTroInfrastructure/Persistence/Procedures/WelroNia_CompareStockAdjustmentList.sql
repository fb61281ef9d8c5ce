-- Sets the connection's stock adjustment lines dated @StartDate to @EndDate (whole days) against the
-- ERP copy of their document (by PostMID) and line (by ItemNo). One row per line, grouped by
-- document and ordered by ItemNo. ERP_ is the project's side, GalsaRo_ the ERP's; a document never
-- posted comes out with every line missing.
CREATE OR ALTER PROCEDURE WelroNia_CompareStockAdjustmentList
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

    SET @Sql = N'SELECT M.AcWelroNiaStockAdjustmentMID AS DocumentMID, D.AcWelroNiaStockAdjustmentDID AS DocumentDID,
            M.DocumentDate, D.ItemNo, M.IsPendingApproval,
            M.AcDYMStockDepartmentID AS ERP_StockDepartmentID, EM.AcStockDepartmentID AS GalsaRo_StockDepartmentID,
            D.AcDYMStockID AS ERP_StockID, ED.AcStockID AS GalsaRo_StockID,
            D.AcDYMUOMID AS ERP_UOM, ED.AcStockUOMID AS GalsaRo_UOM,
            D.AcDYMAdjustmentTypeID AS ERP_TypeID, ED.AcStockAdjustmentTypeID AS GalsaRo_TypeID,
            D.Quantity AS ERP_Quantity, ISNULL(ED.ItemQuantity, 0) AS GalsaRo_Quantity,
            D.Quantity - ISNULL(ED.ItemQuantity, 0) AS QuantityDifference,
            CASE WHEN ED.AcStockAdjustmentDID IS NULL OR ED.AcStockID <> D.AcDYMStockID OR ED.AcStockUOMID <> ISNULL(D.AcDYMUOMID, N'''') THEN N''Y'' ELSE N''N'' END AS IsMissingInGalsaRo,
            CASE WHEN D.Quantity <> ISNULL(ED.ItemQuantity, 0) THEN N''Y'' ELSE N''N'' END AS IsQuantityMismatch,
            CASE WHEN ISNULL(ED.AcStockAdjustmentTypeID, N'''') <> ISNULL(D.AcDYMAdjustmentTypeID, N'''') THEN N''Y'' ELSE N''N'' END AS IsTypeMismatch
        FROM AcWelroNiaStockAdjustmentM M
        INNER JOIN AcWelroNiaStockAdjustmentD D ON D.AcWelroNiaStockAdjustmentMID = M.AcWelroNiaStockAdjustmentMID
        LEFT JOIN ' + @Erp + N'AcStockAdjustmentM EM ON EM.AcStockAdjustmentMID = M.PostMID AND M.PostDate IS NOT NULL
        LEFT JOIN ' + @Erp + N'AcStockAdjustmentD ED ON ED.AcStockAdjustmentMID = EM.AcStockAdjustmentMID AND ED.ItemNo = D.ItemNo
        WHERE M.AcWelroNiaConnectionID = @ConnectionID
          AND M.DocumentDate >= CAST(@StartDate AS date) AND M.DocumentDate < DATEADD(day, 1, CAST(@EndDate AS date))
        ORDER BY M.DocumentDate, M.AcWelroNiaStockAdjustmentMID, D.ItemNo';
    EXEC sp_executesql @Sql, N'@ConnectionID nvarchar(50), @StartDate datetime, @EndDate datetime',
         @ConnectionID = @ConnectionID, @StartDate = @StartDate, @EndDate = @EndDate;
END
