CREATE OR ALTER PROCEDURE WelroNia_CompareSupPurchaseReqList
    @ConnectionID nvarchar(50),
    @StartDate datetime,
    @EndDate datetime
AS
BEGIN
    -- Sets each line of the connection's purchase requisitions dated in the range (both days included) beside
    -- the line of the same item number in the ERP document of its number (PostMID). ERP_ columns are
    -- the terminal's document, GalsaRo_ columns the ERP's; one row per terminal line, lines of a
    -- document together in item order.
    SET NOCOUNT ON;

    DECLARE @Db nvarchar(128), @E nvarchar(300), @sql nvarchar(max);
    SELECT @Db = GalsaroName FROM AcWelroNiaConnections WHERE AcWelroNiaConnectionID = @ConnectionID;
    IF ISNULL(@Db, N'') = N''
        THROW 50000, N'The WelroNia connection was not found.', 1;
    SET @E = QUOTENAME(@Db) + N'.dbo.';

    SET @sql = N'SELECT M.AcWelroNiaSupPurchaseReqMID AS DocumentMID,
       D.AcWelroNiaSupPurchaseReqDID AS DocumentDID,
       M.DocumentDate,
       D.ItemNo,
       M.DeliveryDate,
       M.AcDYMSupPORequestorID AS ERP_PORequestorID,
       EM.AcSupPORequestorID AS GalsaRo_PORequestorID,
       M.AcDYMStockDepartmentID AS ERP_StockDepartmentID,
       EM.AcStockDepartmentID AS GalsaRo_StockDepartmentID,
       D.AcDYMStockID AS ERP_StockID,
       ED.AcStockID AS GalsaRo_StockID,
       D.AcDYMUOMID AS ERP_UOM,
       ED.AcStockUOMID AS GalsaRo_UOM,
       CAST(D.Quantity AS decimal(19, 4)) AS ERP_Quantity,
       CAST(ISNULL(ED.ItemQuantity, 0) AS decimal(19, 4)) AS GalsaRo_Quantity,
       CAST(D.Quantity - ISNULL(ED.ItemQuantity, 0) AS decimal(19, 4)) AS QuantityDifference,
       CASE WHEN ED.ItemNo IS NULL THEN N''Y'' ELSE N''N'' END AS IsMissingInGalsaRo,
       CASE WHEN ED.ItemNo IS NULL OR D.Quantity <> ED.ItemQuantity THEN N''Y'' ELSE N''N'' END AS IsQuantityMismatch
FROM AcWelroNiaSupPurchaseReqM M
JOIN AcWelroNiaSupPurchaseReqD D ON D.AcWelroNiaSupPurchaseReqMID = M.AcWelroNiaSupPurchaseReqMID
LEFT JOIN ' + @E + N'AcSupPurchaseOrderReqM EM ON EM.AcSupPurchaseOrderReqMID = M.PostMID
LEFT JOIN ' + @E + N'AcSupPurchaseOrderReqD ED ON ED.AcSupPurchaseOrderReqMID = EM.AcSupPurchaseOrderReqMID AND ED.ItemNo = D.ItemNo
WHERE M.AcWelroNiaConnectionID = @ConnectionID
  AND M.DocumentDate >= CAST(@StartDate AS date) AND M.DocumentDate < DATEADD(day, 1, CAST(@EndDate AS date))
ORDER BY M.DocumentDate, M.AcWelroNiaSupPurchaseReqMID, D.ItemNo';
    EXEC sp_executesql @sql, N'@ConnectionID nvarchar(50), @StartDate datetime, @EndDate datetime',
        @ConnectionID = @ConnectionID, @StartDate = @StartDate, @EndDate = @EndDate;
END
