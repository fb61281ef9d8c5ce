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

    -- Goods receive records of the location and supplier from which no goods receive note has been
    -- made yet (the project's goods receive notes keep the record they were made from).
    DECLARE @sql nvarchar(max) = N'
SELECT m.AcSupGoodsReceiveRecordMID, m.DocumentDate, m.AcSupplierID, s.AcSupplierName, m.RefDocumentNo, m.AcLocationID,
       m.AcStockDepartmentID, m.SupplierDONumber AS GRRSupplierDONumber, m.AcSupPurchaseOrderMID AS GRRAcSupPurchaseOrderMID,
       m.SupplierInvoiceNumber AS GRRSupplierInvoiceNumber, m.SupplierInvoiceDate AS GRRSupplierInvoiceDate,
       CAST(ISNULL(m.DocumentFinalAmount, 0) AS decimal(19, 4)) AS DocumentFinalAmount,
       m.AcSupGoodsReceiveRecordMID AS DocumentMID
FROM ' + @E + N'AcSupGoodsReceiveRecordM m
LEFT JOIN ' + @E + N'AcSupplier s ON s.AcSupplierID = m.AcSupplierID
WHERE m.AcCompanyID = @CompanyID AND m.AcLocationID = @LocationID AND m.AcSupplierID = @SupplierID
  AND (@IsFilterStockDepartment <> N''Y'' OR m.AcStockDepartmentID = @FilterStockDepartmentID)
  AND NOT EXISTS (SELECT 1 FROM AcWelroNiaSupGoodsReceiveNoteM om
                  WHERE om.AcSupGoodsReceiveRecordMID = m.AcSupGoodsReceiveRecordMID
                    AND om.AcWelroNiaConnectionID = @ConnectionID AND om.DeletedOn IS NULL AND om.Status <> 2)
ORDER BY m.DocumentDate, m.AcSupGoodsReceiveRecordMID';
    EXEC sp_executesql @sql,
        N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @LocationID nvarchar(50), @SupplierID nvarchar(50), @IsFilterStockDepartment nvarchar(1), @FilterStockDepartmentID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @LocationID = @LocationID, @SupplierID = @SupplierID,
        @IsFilterStockDepartment = @IsFilterStockDepartment, @FilterStockDepartmentID = @FilterStockDepartmentID;
END
