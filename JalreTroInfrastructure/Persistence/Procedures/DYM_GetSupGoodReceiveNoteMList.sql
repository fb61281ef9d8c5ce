CREATE OR ALTER PROCEDURE DYM_GetSupGoodReceiveNoteMList
    @ConnectionID nvarchar(50),
    @LocationID nvarchar(50),
    @SupplierID nvarchar(50),
    @IsFilterStockDepartment nvarchar(1),
    @FilterStockDepartmentID nvarchar(50)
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

    -- Goods receive notes of the location and supplier with a line not yet fully returned (by an
    -- ERP goods return note line or a terminal one not yet synced).
    DECLARE @sql nvarchar(max) = N'
SELECT m.AcSupGoodsReceiveNoteMID, m.DocumentDate, m.RefDocumentNo, m.AcLocationID, m.AcStockDepartmentID,
       m.SupplierDONumber, m.AcSupplierID, s.AcSupplierName, m.AcSupGoodsReceiveNoteMID AS DocumentMID
FROM ' + @E + N'AcSupGoodsReceiveNoteM m
LEFT JOIN ' + @E + N'AcSupplier s ON s.AcSupplierID = m.AcSupplierID
WHERE m.AcCompanyID = @CompanyID AND m.AcLocationID = @LocationID AND m.AcSupplierID = @SupplierID
  AND (@IsFilterStockDepartment <> N''Y'' OR m.AcStockDepartmentID = @FilterStockDepartmentID)
  AND EXISTS (SELECT 1 FROM ' + @E + N'AcSupGoodsReceiveNoteD d
              LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcSupGoodsReturnNoteD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaSupGoodsReturnNoteD od JOIN AcWelroNiaSupGoodsReturnNoteM om ON om.AcWelroNiaSupGoodsReturnNoteMID = od.AcWelroNiaSupGoodsReturnNoteMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcSupGoodsReceiveNoteMID AND mt.MatchItemNo = d.ItemNo
              WHERE d.AcSupGoodsReceiveNoteMID = m.AcSupGoodsReceiveNoteMID AND d.ItemQuantity > ISNULL(mt.Qty, 0))
ORDER BY m.DocumentDate, m.AcSupGoodsReceiveNoteMID';
    EXEC sp_executesql @sql,
        N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @LocationID nvarchar(50), @SupplierID nvarchar(50), @IsFilterStockDepartment nvarchar(1), @FilterStockDepartmentID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @LocationID = @LocationID, @SupplierID = @SupplierID,
        @IsFilterStockDepartment = @IsFilterStockDepartment, @FilterStockDepartmentID = @FilterStockDepartmentID;
END
