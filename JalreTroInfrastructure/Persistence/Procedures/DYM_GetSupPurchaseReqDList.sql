CREATE OR ALTER PROCEDURE DYM_GetSupPurchaseReqDList
    @ConnectionID nvarchar(50),
    @AcSupPurchaseReqMID nvarchar(50)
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

    -- The lines of one requisition with the quantity already ordered and the quantity still open.
    DECLARE @sql nvarchar(max) = N'
SELECT d.AcSupPurchaseOrderReqMID, d.AcSupPurchaseOrderReqDID, m.AcLocationID, m.DocumentDate,
       d.AcStockID, d.AcStockUOMID, d.StockBarcode,
       CAST(d.ItemQuantity AS decimal(19, 4)) AS ItemQuantity,
       CAST(CASE WHEN d.ItemQuantity > ISNULL(mt.Qty, 0) THEN d.ItemQuantity - ISNULL(mt.Qty, 0) ELSE 0 END AS decimal(19, 4)) AS BalanceQuantity,
       CAST(ISNULL(mt.Qty, 0) AS decimal(19, 4)) AS TotalMatchQuantity,
       sc.StockDescription1, CAST(d.ItemNo AS int) AS ItemNo
FROM ' + @E + N'AcSupPurchaseOrderReqD d
JOIN ' + @E + N'AcSupPurchaseOrderReqM m ON m.AcSupPurchaseOrderReqMID = d.AcSupPurchaseOrderReqMID
LEFT JOIN ' + @E + N'AcStockCompany sc ON sc.AcStockID = d.AcStockID AND sc.AcStockUOMID = d.AcStockUOMID AND sc.AcCompanyID = m.AcCompanyID
LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcSupPurchaseOrderD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaSupPurchaseOrderD od JOIN AcWelroNiaSupPurchaseOrderM om ON om.AcWelroNiaSupPurchaseOrderMID = od.AcWelroNiaSupPurchaseOrderMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcSupPurchaseOrderReqMID AND mt.MatchItemNo = d.ItemNo
WHERE d.AcSupPurchaseOrderReqMID = @MID AND m.AcCompanyID = @CompanyID
ORDER BY d.ItemNo';
    EXEC sp_executesql @sql, N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @MID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @MID = @AcSupPurchaseReqMID;
END
