CREATE OR ALTER PROCEDURE DYM_GetSupPurchaseOrderMListForGRR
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

    -- Purchase orders of the location and supplier whose amount (with tax) is not yet fully
    -- recorded by the lines of ERP goods receive records and unsynced terminal ones, each on
    -- the purchase order of its line.
    DECLARE @sql nvarchar(max) = N'
SELECT m.AcSupPurchaseOrderMID, m.DocumentDate, m.DeliveryDate, m.RefDocumentNo, m.AcSupplierID, s.AcSupplierName,
       m.AcLocationID, m.AcStockDepartmentID, m.AcSupPurchaseOrderMID AS DocumentMID,
       CAST(ISNULL(m.DocumentFinalAmount, 0) AS decimal(19, 4)) AS ItemTotalPriceWithGST,
       CAST(ISNULL(ga.Amount, 0) AS decimal(19, 4)) AS TotalMatchAmount,
       CAST(ISNULL(m.DocumentFinalAmount, 0) - ISNULL(ga.Amount, 0) AS decimal(19, 4)) AS BalanceAmount
FROM ' + @E + N'AcSupPurchaseOrderM m
LEFT JOIN ' + @E + N'AcSupplier s ON s.AcSupplierID = m.AcSupplierID
LEFT JOIN (SELECT PurchaseOrderMID, SUM(Amount) AS Amount FROM (
            SELECT AcSupPurchaseOrderMID AS PurchaseOrderMID, ItemTotalPriceWithGST AS Amount FROM ' + @E + N'AcSupGoodsReceiveRecordD
            UNION ALL SELECT od.AcDYMPurchaseOrderMID, od.ItemTotalPriceWithGST FROM AcWelroNiaSupGoodsReceiveRecordD od
                  JOIN AcWelroNiaSupGoodsReceiveRecordM om ON om.AcWelroNiaSupGoodsReceiveRecordMID = od.AcWelroNiaSupGoodsReceiveRecordMID
                  WHERE od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY PurchaseOrderMID) ga ON ga.PurchaseOrderMID = m.AcSupPurchaseOrderMID
WHERE m.AcCompanyID = @CompanyID AND m.AcLocationID = @LocationID AND m.AcSupplierID = @SupplierID
  AND (@IsFilterStockDepartment <> N''Y'' OR m.AcStockDepartmentID = @FilterStockDepartmentID)
  AND ISNULL(m.DocumentFinalAmount, 0) > ISNULL(ga.Amount, 0)
ORDER BY m.DocumentDate, m.AcSupPurchaseOrderMID';
    EXEC sp_executesql @sql,
        N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @LocationID nvarchar(50), @SupplierID nvarchar(50), @IsFilterStockDepartment nvarchar(1), @FilterStockDepartmentID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @LocationID = @LocationID, @SupplierID = @SupplierID,
        @IsFilterStockDepartment = @IsFilterStockDepartment, @FilterStockDepartmentID = @FilterStockDepartmentID;
END
