CREATE OR ALTER PROCEDURE DYM_GetSupGoodReceiveNoteDList
    @ConnectionID nvarchar(50),
    @AcSupGoodReceiveNoteMID nvarchar(50)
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

    -- The lines of one goods receive note with the quantity already returned (ERP goods return note
    -- lines and terminal ones not yet synced) and the quantity still returnable.
    DECLARE @sql nvarchar(max) = N'
SELECT d.AcSupGoodsReceiveNoteMID, d.AcSupGoodsReceiveNoteDID, CAST(d.ItemNo AS int) AS ItemNo, m.AcLocationID, m.DocumentDate,
       d.AcStockID, d.AcStockUOMID, d.StockBarcode,
       CAST(d.ItemQuantity AS decimal(19, 4)) AS ItemQuantity, CAST(d.ItemQuantity AS decimal(19, 4)) AS PurchaseQuantity,
       CAST(CASE WHEN d.ItemQuantity > ISNULL(mt.Qty, 0) THEN d.ItemQuantity - ISNULL(mt.Qty, 0) ELSE 0 END AS decimal(19, 4)) AS BalanceQuantity,
       CAST(ISNULL(mt.Qty, 0) AS decimal(19, 4)) AS TotalMatchQuantity,
       ISNULL(d.MatchDocumentNo, N'''') AS RefDocumentDNo, m.AcSupplierID, ISNULL(m.AcSupplierID, N'''') AS AcDebitorID,
       d.AcStockID AS AcItemID, sc.StockDescription1,
       CAST(ISNULL(LEN(sc.AcStockDepartmentID), 0) AS smallint) AS stockDepartmentCodeLength,
       N'''' AS StockDocFormat, N'''' AS BatchNumberString, N'''' AS ItemContainerSerialNoString
FROM ' + @E + N'AcSupGoodsReceiveNoteD d
JOIN ' + @E + N'AcSupGoodsReceiveNoteM m ON m.AcSupGoodsReceiveNoteMID = d.AcSupGoodsReceiveNoteMID
LEFT JOIN ' + @E + N'AcStockCompany sc ON sc.AcStockID = d.AcStockID AND sc.AcStockUOMID = d.AcStockUOMID AND sc.AcCompanyID = m.AcCompanyID
LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcSupGoodsReturnNoteD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaSupGoodsReturnNoteD od JOIN AcWelroNiaSupGoodsReturnNoteM om ON om.AcWelroNiaSupGoodsReturnNoteMID = od.AcWelroNiaSupGoodsReturnNoteMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcSupGoodsReceiveNoteMID AND mt.MatchItemNo = d.ItemNo
WHERE d.AcSupGoodsReceiveNoteMID = @MID AND m.AcCompanyID = @CompanyID
ORDER BY d.ItemNo';
    EXEC sp_executesql @sql, N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @MID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @MID = @AcSupGoodReceiveNoteMID;
END
