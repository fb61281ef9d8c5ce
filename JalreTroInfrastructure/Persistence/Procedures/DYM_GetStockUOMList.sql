CREATE OR ALTER PROCEDURE DYM_GetStockUOMList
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

    DECLARE @sql nvarchar(max) = N'
SELECT u.AcStockUOMID, u.AcStockUOMDesc
FROM ' + @E + N'AcStockUOM u
ORDER BY u.AcStockUOMID';
    EXEC sp_executesql @sql;
END
