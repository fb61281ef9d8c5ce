CREATE OR ALTER PROCEDURE DYM_GetSupGoodReceiveRecordMList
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

    -- One row per purchase order a goods receive record of the location and supplier covers, while
    -- no goods receive note (ERP, or terminal not yet synced) has been made from that record and
    -- order.
    DECLARE @sql nvarchar(max) = N'
SELECT m.AcSupGoodsReceiveRecordMID, m.DocumentDate, m.AcSupplierID, s.AcSupplierName, m.RefDocumentNo, m.AcLocationID,
       m.AcStockDepartmentID, d.SupplierDONumber AS GRRSupplierDONumber, d.AcSupPurchaseOrderMID AS GRRAcSupPurchaseOrderMID,
       d.SupplierInvoiceNumber AS GRRSupplierInvoiceNumber, d.SupplierInvoiceDate AS GRRSupplierInvoiceDate,
       CAST(ISNULL(m.DocumentFinalAmount, 0) AS decimal(19, 4)) AS DocumentFinalAmount,
       m.AcSupGoodsReceiveRecordMID AS DocumentMID
FROM ' + @E + N'AcSupGoodsReceiveRecordM m
JOIN ' + @E + N'AcSupGoodsReceiveRecordD d ON d.AcSupGoodsReceiveRecordMID = m.AcSupGoodsReceiveRecordMID
LEFT JOIN ' + @E + N'AcSupplier s ON s.AcSupplierID = m.AcSupplierID
WHERE m.AcCompanyID = @CompanyID AND m.AcLocationID = @LocationID AND m.AcSupplierID = @SupplierID
  AND ISNULL(m.IsCancel, ''N'') = ''N''
  AND (@IsFilterStockDepartment <> N''Y'' OR m.AcStockDepartmentID = @FilterStockDepartmentID)
  AND NOT EXISTS (SELECT 1 FROM ' + @E + N'AcSupGoodsReceiveNoteM n
                  WHERE n.AcSupGoodsReceiveRecordMID = m.AcSupGoodsReceiveRecordMID
                    AND n.GRRAcSupPurchaseOrderMID = d.AcSupPurchaseOrderMID AND ISNULL(n.IsCancel, ''N'') = ''N'')
  AND NOT EXISTS (SELECT 1 FROM AcWelroNiaSupGoodsReceiveNoteM om
                  WHERE om.AcSupGoodsReceiveRecordMID = m.AcSupGoodsReceiveRecordMID
                    AND om.GRRAcSupPurchaseOrderMID = d.AcSupPurchaseOrderMID
                    AND om.AcWelroNiaConnectionID = @ConnectionID AND om.DeletedOn IS NULL
                    AND om.PostDate IS NULL AND om.Status <> 2)
ORDER BY m.DocumentDate, m.AcSupGoodsReceiveRecordMID, d.ItemNo';
    EXEC sp_executesql @sql,
        N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @LocationID nvarchar(50), @SupplierID nvarchar(50), @IsFilterStockDepartment nvarchar(1), @FilterStockDepartmentID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @LocationID = @LocationID, @SupplierID = @SupplierID,
        @IsFilterStockDepartment = @IsFilterStockDepartment, @FilterStockDepartmentID = @FilterStockDepartmentID;
END
