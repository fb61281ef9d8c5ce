CREATE OR ALTER PROCEDURE DYM_GetStockUDGroupDList
    @ConnectionID nvarchar(50),
    @LocationID nvarchar(50),
    @StockUDGroupID nvarchar(50),
    @GroupNumber int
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

    -- The company's stock in one user-defined group (of slot 1, 2 or 3) with its reorder levels and
    -- its quantities at the location.
    -- SalesQuantity is what open sales orders of the location still have to deliver, IncomingQuantity
    -- what open purchase orders of the location still have to receive (ERP matches and terminal
    -- documents not yet synced taken off).
    IF @GroupNumber NOT IN (1, 2, 3)
        THROW 50000, N'The group number must be 1, 2 or 3.', 1;
    DECLARE @G nvarchar(1) = CAST(@GroupNumber AS nvarchar(1));
    DECLARE @sql nvarchar(max) = N'
SELECT sc.AcStockID, sc.AcStockUOMID, sc.StockBarcode,
       CAST(ISNULL(sc.QuantityMinimumLevel, 0) AS decimal(19, 4)) AS QuantityMinimumLevel,
       CAST(ISNULL(sc.QuantityReorderLevel, 0) AS decimal(19, 4)) AS QuantityReorderLevel,
       CAST(ISNULL(sc.QuantityReoderDefaultValue, 0) AS decimal(19, 4)) AS QuantityReoderDefaultValue,
       CAST(ISNULL(bl.BalanceQuantity, 0) AS decimal(19, 4)) AS BalanceQuantity,
       CAST(ISNULL(so.Qty, 0) AS decimal(19, 4)) AS SalesQuantity,
       CAST(ISNULL(po.Qty, 0) AS decimal(19, 4)) AS IncomingQuantity
FROM ' + @E + N'AcStockCompany sc
LEFT JOIN ' + @E + N'AcStockBalanceLocation bl ON bl.AcStockID = sc.AcStockID AND bl.AcStockUOMID = sc.AcStockUOMID AND bl.AcLocationID = @LocationID
LEFT JOIN (SELECT m.AcLocationID, d.AcStockID, d.AcStockUOMID,
                  SUM(CASE WHEN d.ItemQuantity > ISNULL(mt.Qty, 0) THEN d.ItemQuantity - ISNULL(mt.Qty, 0) ELSE 0 END) AS Qty
           FROM ' + @E + N'AcCusSalesOrderD d
           JOIN ' + @E + N'AcCusSalesOrderM m ON m.AcCusSalesOrderMID = d.AcCusSalesOrderMID
           LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcCusDeliveryOrderD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcCusInvoiceD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaCusDeliveryOrderD od JOIN AcWelroNiaCusDeliveryOrderM om ON om.AcWelroNiaCusDeliveryOrderMID = od.AcWelroNiaCusDeliveryOrderMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcCusSalesOrderMID AND mt.MatchItemNo = d.ItemNo
           WHERE m.AcCompanyID = @CompanyID AND ISNULL(m.IsCancel, ''N'') = ''N''
           GROUP BY m.AcLocationID, d.AcStockID, d.AcStockUOMID) so ON so.AcLocationID = @LocationID AND so.AcStockID = sc.AcStockID AND so.AcStockUOMID = sc.AcStockUOMID
LEFT JOIN (SELECT m.AcLocationID, d.AcStockID, d.AcStockUOMID,
                  SUM(CASE WHEN d.ItemQuantity > ISNULL(mt.Qty, 0) THEN d.ItemQuantity - ISNULL(mt.Qty, 0) ELSE 0 END) AS Qty
           FROM ' + @E + N'AcSupPurchaseOrderD d
           JOIN ' + @E + N'AcSupPurchaseOrderM m ON m.AcSupPurchaseOrderMID = d.AcSupPurchaseOrderMID
           LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcSupGoodsReceiveNoteD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaSupGoodsReceiveNoteD od JOIN AcWelroNiaSupGoodsReceiveNoteM om ON om.AcWelroNiaSupGoodsReceiveNoteMID = od.AcWelroNiaSupGoodsReceiveNoteMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcSupPurchaseOrderMID AND mt.MatchItemNo = d.ItemNo
           WHERE m.AcCompanyID = @CompanyID
           GROUP BY m.AcLocationID, d.AcStockID, d.AcStockUOMID) po ON po.AcLocationID = @LocationID AND po.AcStockID = sc.AcStockID AND po.AcStockUOMID = sc.AcStockUOMID
WHERE sc.AcCompanyID = @CompanyID AND sc.AcStockUDGroup' + @G + N'ID = @StockUDGroupID
ORDER BY sc.AcStockID, sc.AcStockUOMID';
    EXEC sp_executesql @sql, N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @LocationID nvarchar(50), @StockUDGroupID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @LocationID = @LocationID, @StockUDGroupID = @StockUDGroupID;
END
