CREATE OR ALTER PROCEDURE DYM_GetSupGoodReceiveRecordDList
    @ConnectionID nvarchar(50),
    @AcSupGoodReceiveRecordMID nvarchar(50),
    @AcSupPurchaseOrderMID nvarchar(50)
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

    -- The lines of the purchase order a goods receive record covers, with the quantity already
    -- received (ERP goods receive note lines and unsynced terminal ones) and still open.
    DECLARE @sql nvarchar(max) = N'
SELECT r.AcSupGoodsReceiveRecordMID, d.AcSupPurchaseOrderMID, CAST(d.ItemNo AS int) AS ItemNo, m.AcLocationID, r.DocumentDate,
       d.AcStockID, d.AcStockUOMID, d.StockBarcode,
       CAST(d.ItemQuantity AS decimal(19, 4)) AS ItemQuantity,
       CAST(CASE WHEN d.ItemQuantity > ISNULL(mt.Qty, 0) THEN d.ItemQuantity - ISNULL(mt.Qty, 0) ELSE 0 END AS decimal(19, 4)) AS BalanceQuantity,
       CAST(ISNULL(mt.Qty, 0) AS decimal(19, 4)) AS TotalMatchQuantity,
       CAST(d.ItemUnitPrice AS decimal(19, 4)) AS UnitPrice, sc.StockDescription1
FROM ' + @E + N'AcSupGoodsReceiveRecordM r
JOIN ' + @E + N'AcSupPurchaseOrderM m ON m.AcSupPurchaseOrderMID = @POMID
JOIN ' + @E + N'AcSupPurchaseOrderD d ON d.AcSupPurchaseOrderMID = m.AcSupPurchaseOrderMID
LEFT JOIN ' + @E + N'AcStockCompany sc ON sc.AcStockID = d.AcStockID AND sc.AcStockUOMID = d.AcStockUOMID AND sc.AcCompanyID = m.AcCompanyID
LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcSupGoodsReceiveNoteD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaSupGoodsReceiveNoteD od JOIN AcWelroNiaSupGoodsReceiveNoteM om ON om.AcWelroNiaSupGoodsReceiveNoteMID = od.AcWelroNiaSupGoodsReceiveNoteMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcSupPurchaseOrderMID AND mt.MatchItemNo = d.ItemNo
WHERE r.AcSupGoodsReceiveRecordMID = @GRRMID AND r.AcCompanyID = @CompanyID
  AND (r.AcSupPurchaseOrderMID = @POMID
       OR EXISTS (SELECT 1 FROM ' + @E + N'AcSupGoodsReceiveRecordD rd
                  WHERE rd.AcSupGoodsReceiveRecordMID = r.AcSupGoodsReceiveRecordMID AND rd.AcSupPurchaseOrderMID = @POMID))
ORDER BY d.ItemNo';
    EXEC sp_executesql @sql, N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @GRRMID nvarchar(50), @POMID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @GRRMID = @AcSupGoodReceiveRecordMID, @POMID = @AcSupPurchaseOrderMID;
END
