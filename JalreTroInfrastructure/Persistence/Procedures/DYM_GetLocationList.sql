CREATE OR ALTER PROCEDURE DYM_GetLocationList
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
SELECT l.AcLocationID, l.AcLocationDesc AS AcLocationName, l.AcCompanyID,
       l.Address1, l.Address2, l.Address3, l.Address4, l.Phone1, l.Phone2, l.Fax,
       l.Contact1, l.Contact2, l.Attention
FROM ' + @E + N'AcLocation l
WHERE l.AcCompanyID = @CompanyID
ORDER BY l.AcLocationID';
    EXEC sp_executesql @sql, N'@CompanyID nvarchar(50)', @CompanyID = @CompanyID;
END
