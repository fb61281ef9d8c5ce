CREATE OR ALTER PROCEDURE DYM_GetSupPurchaseReqMList
    @ConnectionID nvarchar(50),
    @LocationID nvarchar(50),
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

    -- Requisitions of the location with a line not yet fully ordered: ordered means matched by an
    -- ERP purchase order line or by a terminal purchase order line not yet synced.
    DECLARE @sql nvarchar(max) = N'
SELECT m.AcSupPurchaseOrderReqMID, m.RefDocumentNo, m.DocumentDate, m.DeliveryDate, m.AcLocationID,
       m.AcStockDepartmentID, m.AcSupPurchaseOrderReqMID AS DocumentMID
FROM ' + @E + N'AcSupPurchaseOrderReqM m
WHERE m.AcCompanyID = @CompanyID AND m.AcLocationID = @LocationID
  AND (@IsFilterStockDepartment <> N''Y'' OR m.AcStockDepartmentID = @FilterStockDepartmentID)
  AND EXISTS (SELECT 1 FROM ' + @E + N'AcSupPurchaseOrderReqD d
              LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcSupPurchaseOrderD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaSupPurchaseOrderD od JOIN AcWelroNiaSupPurchaseOrderM om ON om.AcWelroNiaSupPurchaseOrderMID = od.AcWelroNiaSupPurchaseOrderMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcSupPurchaseOrderReqMID AND mt.MatchItemNo = d.ItemNo
              WHERE d.AcSupPurchaseOrderReqMID = m.AcSupPurchaseOrderReqMID AND d.ItemQuantity > ISNULL(mt.Qty, 0))
ORDER BY m.DocumentDate, m.AcSupPurchaseOrderReqMID';
    EXEC sp_executesql @sql,
        N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @LocationID nvarchar(50), @IsFilterStockDepartment nvarchar(1), @FilterStockDepartmentID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @LocationID = @LocationID,
        @IsFilterStockDepartment = @IsFilterStockDepartment, @FilterStockDepartmentID = @FilterStockDepartmentID;
END
