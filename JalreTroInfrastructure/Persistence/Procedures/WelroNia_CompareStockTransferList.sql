-- Sets the connection's stock transfer lines dated @StartDate to @EndDate (whole days) against the ERP copy of
-- their document (by PostMID) and line (by ItemNo). One row per line, grouped by document and
-- ordered by ItemNo. ERP_ is the project's side, GalsaRo_ the ERP's; a document never posted comes
-- out with every line missing.
-- A transfer has no supplier: ERPSupplierID/GalsaRoSupplierID carry the to-location of each side.
CREATE OR ALTER PROCEDURE WelroNia_CompareStockTransferList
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

    SET @Sql = N'SELECT M.AcWelroNiaStockTransferMID AS DocumentMID, D.AcWelroNiaStockTransferDID AS DocumentDID, M.DocumentDate, D.ItemNo,
            M.AcDYMLocationToID AS ERPSupplierID, EM.AcLocationToID AS GalsaRoSupplierID,
            CASE WHEN D.IsMatch = 1 THEN ISNULL(D.MatchDocumentNo, N''-'') ELSE N''-'' END AS MatchDocNoERP, ISNULL(ED.MatchDocumentNo, N''-'') AS MatchDocNoGalsaRo,
            CASE WHEN D.IsMatch = 1 THEN ISNULL(D.MatchType, N''-'') ELSE N''-'' END AS MatchTypeERP, ISNULL(ED.MatchType, N''-'') AS MatchTypeGalsaRo,
            CASE WHEN D.IsMatch = 1 THEN D.MatchItemNo ELSE 0 END AS MatchItemNoERP, ISNULL(ED.MatchItemNo, 0) AS MatchItemNoGalsaRo,
            CASE WHEN CASE WHEN D.IsMatch = 1 THEN ISNULL(D.MatchDocumentNo, N''-'') ELSE N''-'' END <> ISNULL(ED.MatchDocumentNo, N''-'')
                   OR CASE WHEN D.IsMatch = 1 THEN ISNULL(D.MatchType, N''-'') ELSE N''-'' END <> ISNULL(ED.MatchType, N''-'')
                   OR CASE WHEN D.IsMatch = 1 THEN D.MatchItemNo ELSE 0 END <> ISNULL(ED.MatchItemNo, 0) THEN N''Y'' ELSE N''N'' END AS IsMatchDocMismatch,
            D.AcDYMStockID AS ERP_StockID, ED.AcStockID AS GalsaRo_StockID,
            D.AcDYMUOMID AS ERP_UOM, ED.AcStockUOMID AS GalsaRo_UOM,
            D.Quantity AS ERP_Quantity, ISNULL(ED.ItemQuantity, 0) AS GalsaRo_Quantity,
            D.Quantity - ISNULL(ED.ItemQuantity, 0) AS QuantityDifference,
            CASE WHEN ED.AcStockTransferDID IS NULL OR ED.AcStockID <> D.AcDYMStockID OR ED.AcStockUOMID <> D.AcDYMUOMID THEN N''Y'' ELSE N''N'' END AS IsMissingInGalsaRo,
            CASE WHEN D.Quantity <> ISNULL(ED.ItemQuantity, 0) THEN N''Y'' ELSE N''N'' END AS IsQuantityMismatch
        FROM AcWelroNiaStockTransferM M
        INNER JOIN AcWelroNiaStockTransferD D ON D.AcWelroNiaStockTransferMID = M.AcWelroNiaStockTransferMID
        LEFT JOIN ' + @Erp + N'AcStockTransferM EM ON EM.AcStockTransferMID = M.PostMID AND M.PostDate IS NOT NULL
        LEFT JOIN ' + @Erp + N'AcStockTransferD ED ON ED.AcStockTransferMID = EM.AcStockTransferMID AND ED.ItemNo = D.ItemNo
        WHERE M.AcWelroNiaConnectionID = @ConnectionID
          AND M.DocumentDate >= CAST(@StartDate AS date) AND M.DocumentDate < DATEADD(day, 1, CAST(@EndDate AS date))
        ORDER BY M.DocumentDate, M.AcWelroNiaStockTransferMID, D.ItemNo';
    EXEC sp_executesql @Sql, N'@ConnectionID nvarchar(50), @StartDate datetime, @EndDate datetime',
         @ConnectionID = @ConnectionID, @StartDate = @StartDate, @EndDate = @EndDate;
END
