CREATE OR ALTER PROCEDURE WelroNia_CompareSupGoodsReturnNoteList
    @ConnectionID nvarchar(50),
    @StartDate datetime,
    @EndDate datetime
AS
BEGIN
    -- Sets each line of the connection's goods return notes dated in the range (both days included) beside
    -- the line of the same item number in the ERP document of its number (PostMID). ERP_ columns are
    -- the terminal's document, GalsaRo_ columns the ERP's; one row per terminal line, lines of a
    -- document together in item order.
    SET NOCOUNT ON;

    DECLARE @Db nvarchar(128), @E nvarchar(300), @sql nvarchar(max);
    SELECT @Db = GalsaroName FROM AcWelroNiaConnections WHERE AcWelroNiaConnectionID = @ConnectionID;
    IF ISNULL(@Db, N'') = N''
        THROW 50000, N'The WelroNia connection was not found.', 1;
    SET @E = QUOTENAME(@Db) + N'.dbo.';

    SET @sql = N'SELECT M.AcWelroNiaSupGoodsReturnNoteMID AS DocumentMID,
       D.AcWelroNiaSupGoodsReturnNoteDID AS DocumentDID,
       M.DocumentDate,
       D.ItemNo,
       M.IsPendingApproval,
       M.AcDYMStockDepartmentID AS ERP_StockDepartmentID,
       EM.AcStockDepartmentID AS GalsaRo_StockDepartmentID,
       M.AcDYMSupplierID AS ERP_SupplierID,
       EM.AcSupplierID AS GalsaRo_SupplierID,
       D.AcDYMStockID AS ERP_StockID,
       ED.AcStockID AS GalsaRo_StockID,
       D.AcDYMUOMID AS ERP_UOM,
       ED.AcStockUOMID AS GalsaRo_UOM,
       CAST(D.Quantity AS decimal(19, 4)) AS ERP_Quantity,
       CAST(ISNULL(ED.ItemQuantity, 0) AS decimal(19, 4)) AS GalsaRo_Quantity,
       CAST(D.Quantity - ISNULL(ED.ItemQuantity, 0) AS decimal(19, 4)) AS QuantityDifference,
       CASE WHEN ED.ItemNo IS NULL THEN N''Y'' ELSE N''N'' END AS IsMissingInGalsaRo,
       CASE WHEN ED.ItemNo IS NULL OR D.Quantity <> ED.ItemQuantity THEN N''Y'' ELSE N''N'' END AS IsQuantityMismatch,
       CASE WHEN D.IsMatch = 1 THEN D.MatchItemNo ELSE 0 END AS ERP_MatchItemNo,
       ISNULL(ED.MatchItemNo, 0) AS GalsaRo_MatchItemNo,
       CASE WHEN D.IsMatch = 1 THEN ISNULL(D.MatchDocumentNo, N'''') ELSE N'''' END AS ERP_MatchDocNo,
       ISNULL(ED.MatchDocumentNo, N'''') AS GalsaRo_MatchDocNo,
       CASE WHEN D.IsMatch = 1 THEN ISNULL(D.MatchType, N''-'') ELSE N''-'' END AS ERP_MatchType,
       ISNULL(ED.MatchType, N''-'') AS GalsaRo_MatchType,
       CASE WHEN ED.ItemNo IS NOT NULL
                 AND (CASE WHEN D.IsMatch = 1 THEN ISNULL(D.MatchDocumentNo, N'''') ELSE N'''' END <> ISNULL(ED.MatchDocumentNo, N'''')
                      OR CASE WHEN D.IsMatch = 1 THEN D.MatchItemNo ELSE 0 END <> ISNULL(ED.MatchItemNo, 0))
            THEN N''Y'' ELSE N''N'' END AS IsMatchDocMismatch
FROM AcWelroNiaSupGoodsReturnNoteM M
JOIN AcWelroNiaSupGoodsReturnNoteD D ON D.AcWelroNiaSupGoodsReturnNoteMID = M.AcWelroNiaSupGoodsReturnNoteMID
LEFT JOIN ' + @E + N'AcSupGoodsReturnNoteM EM ON EM.AcSupGoodsReturnNoteMID = M.PostMID
LEFT JOIN ' + @E + N'AcSupGoodsReturnNoteD ED ON ED.AcSupGoodsReturnNoteMID = EM.AcSupGoodsReturnNoteMID AND ED.ItemNo = D.ItemNo
WHERE M.AcWelroNiaConnectionID = @ConnectionID
  AND M.DocumentDate >= CAST(@StartDate AS date) AND M.DocumentDate < DATEADD(day, 1, CAST(@EndDate AS date))
ORDER BY M.DocumentDate, M.AcWelroNiaSupGoodsReturnNoteMID, D.ItemNo';
    EXEC sp_executesql @sql, N'@ConnectionID nvarchar(50), @StartDate datetime, @EndDate datetime',
        @ConnectionID = @ConnectionID, @StartDate = @StartDate, @EndDate = @EndDate;
END
