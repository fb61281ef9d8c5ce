CREATE OR ALTER PROCEDURE DYM_GetStockAdjustmentTypeList
    @ConnectionID nvarchar(50)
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

    -- The factor is the sign the type gives an adjusted quantity: -1 for a minus type, else 1.
    DECLARE @sql nvarchar(max) = N'
SELECT t.AcStockAdjustmentTypeID, t.AcStockAdjustmentTypeDesc, t.PlusMinus,
       CAST(CASE WHEN t.PlusMinus = ''-'' THEN -1 ELSE 1 END AS int) AS AdjustmentFactor
FROM ' + @E + N'AcStockAdjustmentType t
ORDER BY t.AcStockAdjustmentTypeID';
    EXEC sp_executesql @sql;
END
