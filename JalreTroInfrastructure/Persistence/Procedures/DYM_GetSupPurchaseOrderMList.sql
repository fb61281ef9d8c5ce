CREATE OR ALTER PROCEDURE DYM_GetSupPurchaseOrderMList
    @ConnectionID nvarchar(50),
    @LocationID nvarchar(50),
    @SupplierID nvarchar(50),
    @IsForGRR nvarchar(1),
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

    -- Purchase orders of the location and supplier still open: for a goods receive note ('N'), a
    -- line not yet fully received (ERP goods receive note lines and unsynced terminal ones); for a
    -- goods receive record ('Y'), an amount not yet fully recorded (ERP goods receive records
    -- and unsynced terminal ones).
    DECLARE @sql nvarchar(max) = N'
SELECT m.AcSupPurchaseOrderMID, m.DocumentDate, m.RefDocumentNo, m.AcSupplierID, s.AcSupplierName, m.DeliveryDate,
       m.AcLocationID, m.AcStockDepartmentID, m.AcSupPurchaseOrderMID AS DocumentMID,
       CAST(ISNULL(m.DocumentFinalAmount, 0) AS decimal(19, 4)) AS ItemTotalPriceWithGST,
       CAST(ISNULL(m.CurrencyRate, 1) AS decimal(19, 8)) AS ItemCurrencyRate,
       CAST(ISNULL(m.DocumentFinalAmount, 0) * ISNULL(m.CurrencyRate, 1) AS decimal(19, 4)) AS ItemLocalTotalPriceWithGST
FROM ' + @E + N'AcSupPurchaseOrderM m
LEFT JOIN ' + @E + N'AcSupplier s ON s.AcSupplierID = m.AcSupplierID
LEFT JOIN (SELECT PurchaseOrderMID, SUM(Amount) AS Amount FROM (
            SELECT AcSupPurchaseOrderMID AS PurchaseOrderMID, DocumentFinalAmount AS Amount FROM ' + @E + N'AcSupGoodsReceiveRecordM
            UNION ALL SELECT od.AcDYMPurchaseOrderMID, od.ItemTotalPriceWithGST FROM AcWelroNiaSupGoodsReceiveRecordD od
                  JOIN AcWelroNiaSupGoodsReceiveRecordM om ON om.AcWelroNiaSupGoodsReceiveRecordMID = od.AcWelroNiaSupGoodsReceiveRecordMID
                  WHERE od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY PurchaseOrderMID) ga ON ga.PurchaseOrderMID = m.AcSupPurchaseOrderMID
WHERE m.AcCompanyID = @CompanyID AND m.AcLocationID = @LocationID AND m.AcSupplierID = @SupplierID
  AND (@IsFilterStockDepartment <> N''Y'' OR m.AcStockDepartmentID = @FilterStockDepartmentID)
  AND ((@IsForGRR = N''Y'' AND ISNULL(m.DocumentFinalAmount, 0) > ISNULL(ga.Amount, 0))
       OR (@IsForGRR <> N''Y'' AND EXISTS (SELECT 1 FROM ' + @E + N'AcSupPurchaseOrderD d
              LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcSupGoodsReceiveNoteD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaSupGoodsReceiveNoteD od JOIN AcWelroNiaSupGoodsReceiveNoteM om ON om.AcWelroNiaSupGoodsReceiveNoteMID = od.AcWelroNiaSupGoodsReceiveNoteMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcSupPurchaseOrderMID AND mt.MatchItemNo = d.ItemNo
              WHERE d.AcSupPurchaseOrderMID = m.AcSupPurchaseOrderMID AND d.ItemQuantity > ISNULL(mt.Qty, 0))))
ORDER BY m.DocumentDate, m.AcSupPurchaseOrderMID';
    EXEC sp_executesql @sql,
        N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @LocationID nvarchar(50), @SupplierID nvarchar(50), @IsForGRR nvarchar(1), @IsFilterStockDepartment nvarchar(1), @FilterStockDepartmentID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @LocationID = @LocationID, @SupplierID = @SupplierID, @IsForGRR = @IsForGRR,
        @IsFilterStockDepartment = @IsFilterStockDepartment, @FilterStockDepartmentID = @FilterStockDepartmentID;
END
