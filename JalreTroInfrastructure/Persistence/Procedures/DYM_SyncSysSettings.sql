-- Fills the approval, location-control and stock-department flags of one WelroNia settings row from the settings of
-- the connection's company in its ERP database (AcCompanySystemSetting; AcApprovalFlow rows active per document), the
-- location its stock adjustments are booked to (the company's default location, AcCompanySystemSetting.AcLocationID), and
-- refreshes the connection's location, stock department and PO requestor masters (AcDYMLocation, AcDYMStockDepartment,
-- AcDYMSupPORequestor). Raises an error when the connection's ERP database does not exist.
-- Parameters in this order: one caller binds them by position, the other by name.
CREATE OR ALTER PROCEDURE DYM_SyncSysSettings
    @WelroNiaSysSettingID nvarchar(50) = NULL,
    @ConnectionID nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Erp nvarchar(128), @CompanyID nvarchar(50);
    SELECT @Erp = c.GalsaroName, @CompanyID = c.AcDYMCompanyID
    FROM AcWelroNiaConnections c
    WHERE c.AcWelroNiaConnectionID = @ConnectionID AND c.Enabled = 1;
    IF @Erp IS NULL
        RETURN;
    IF DB_ID(@Erp) IS NULL
        THROW 50000, N'The ERP database of the WelroNia connection was not found.', 1;

    DECLARE @StockAdjustmentLocationID nvarchar(50);
    DECLARE @Location bit, @StockDepartment bit, @DeliveryOrder bit, @GoodsReceiveNote bit, @GoodsReturnNote bit, @PurchaseOrder bit, @StockAdjustment bit;
    DECLARE @Db nvarchar(300) = QUOTENAME(@Erp) + N'.dbo.';
    DECLARE @Sql nvarchar(max) = N'
SELECT @Location = CASE WHEN s.EnableLocationControl = ''Y'' THEN 1 ELSE 0 END,
       @StockDepartment = CASE WHEN s.EnableStockControlByStockDepartment = ''Y'' THEN 1 ELSE 0 END,
       @StockAdjustmentLocationID = s.AcLocationID
FROM ' + @Db + N'AcCompanySystemSetting s WHERE s.AcCompanyID = @CompanyID;
SELECT @DeliveryOrder = COUNT(CASE WHEN f.AcObjectID = ''AcCusDeliveryOrder'' THEN 1 END),
       @GoodsReceiveNote = COUNT(CASE WHEN f.AcObjectID = ''AcSupGoodsReceiveNote'' THEN 1 END),
       @GoodsReturnNote = COUNT(CASE WHEN f.AcObjectID = ''AcSupGoodsReturnNote'' THEN 1 END),
       @PurchaseOrder = COUNT(CASE WHEN f.AcObjectID = ''AcSupPurchaseOrder'' THEN 1 END),
       @StockAdjustment = COUNT(CASE WHEN f.AcObjectID = ''AcStockAdjustment'' THEN 1 END)
FROM ' + @Db + N'AcApprovalFlow f WHERE f.AcCompanyID = @CompanyID AND f.IsActive = ''Y'';';
    EXEC sp_executesql @Sql,
        N'@CompanyID nvarchar(50), @StockAdjustmentLocationID nvarchar(50) OUTPUT, @Location bit OUTPUT, @StockDepartment bit OUTPUT, @DeliveryOrder bit OUTPUT, @GoodsReceiveNote bit OUTPUT, @GoodsReturnNote bit OUTPUT, @PurchaseOrder bit OUTPUT, @StockAdjustment bit OUTPUT',
        @CompanyID = @CompanyID, @StockAdjustmentLocationID = @StockAdjustmentLocationID OUTPUT, @Location = @Location OUTPUT, @StockDepartment = @StockDepartment OUTPUT, @DeliveryOrder = @DeliveryOrder OUTPUT,
        @GoodsReceiveNote = @GoodsReceiveNote OUTPUT, @GoodsReturnNote = @GoodsReturnNote OUTPUT, @PurchaseOrder = @PurchaseOrder OUTPUT,
        @StockAdjustment = @StockAdjustment OUTPUT;

    -- The location, stock department and PO requestor masters the uploads check IDs against (AcDYMMasters.sql).
    DELETE FROM AcDYMLocation WHERE AcWelroNiaConnectionID = @ConnectionID;
    DELETE FROM AcDYMStockDepartment WHERE AcWelroNiaConnectionID = @ConnectionID;
    DELETE FROM AcDYMSupPORequestor WHERE AcWelroNiaConnectionID = @ConnectionID;
    SET @Sql = N'
INSERT INTO AcDYMLocation (AcWelroNiaConnectionID, AcDYMLocationID)
SELECT @ConnectionID, l.AcLocationID FROM ' + @Db + N'AcLocation l WHERE l.AcCompanyID = @CompanyID;
INSERT INTO AcDYMStockDepartment (AcWelroNiaConnectionID, AcDYMStockDepartmentID)
SELECT @ConnectionID, d.AcStockDepartmentID FROM ' + @Db + N'AcStockDepartment d;
INSERT INTO AcDYMSupPORequestor (AcWelroNiaConnectionID, AcDYMSupPORequestorID)
SELECT @ConnectionID, r.AcSupPORequestorID FROM ' + @Db + N'AcSupPORequestor r;';
    EXEC sp_executesql @Sql, N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50)', @ConnectionID = @ConnectionID, @CompanyID = @CompanyID;

    UPDATE AcWelroNiaSysSettings
    SET IsEnableLocationControl = ISNULL(@Location, 0),
        IsEnableStockControlByStockDepartment = ISNULL(@StockDepartment, 0),
        IsDeliveryOrderApproval = ISNULL(@DeliveryOrder, 0),
        IsGoodsReceiveNoteApproval = ISNULL(@GoodsReceiveNote, 0),
        IsGoodsReturnNoteApproval = ISNULL(@GoodsReturnNote, 0),
        IsPurchaseOrderApproval = ISNULL(@PurchaseOrder, 0),
        IsStockAdjustmentApproval = ISNULL(@StockAdjustment, 0),
        StockAdjustmentLocationID = @StockAdjustmentLocationID,
        ModifiedOn = GETUTCDATE()
    WHERE AcWelroNiaSysSettingID = @WelroNiaSysSettingID AND AcWelroNiaConnectionID = @ConnectionID;
END
