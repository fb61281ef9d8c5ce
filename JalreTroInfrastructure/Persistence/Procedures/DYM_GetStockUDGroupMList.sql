CREATE OR ALTER PROCEDURE DYM_GetStockUDGroupMList
    @ConnectionID nvarchar(50),
    @GroupNumber int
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

    -- The user-defined stock groups of slot 1, 2 or 3 (each slot has its own table).
    IF @GroupNumber NOT IN (1, 2, 3)
        THROW 50000, N'The group number must be 1, 2 or 3.', 1;
    DECLARE @G nvarchar(1) = CAST(@GroupNumber AS nvarchar(1));
    DECLARE @sql nvarchar(max) = N'
SELECT g.AcStockUDGroup' + @G + N'ID AS AcStockUDGroupID, g.AcStockUDGroup' + @G + N'Desc AS AcStockUDGroupDesc
FROM ' + @E + N'AcStockUDGroup' + @G + N' g
ORDER BY g.AcStockUDGroup' + @G + N'ID';
    EXEC sp_executesql @sql;
END
