CREATE OR ALTER PROCEDURE DYM_GetUserLocationAsList
    @ConnectionID nvarchar(50),
    @GalsaRoUserID nvarchar(50)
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

    -- The company's locations the ERP user may use: all of them when the user's default-location
    -- row allows access to every location, else those the user's location rows allow.
    DECLARE @sql nvarchar(max) = N'
SELECT l.AcLocationID
FROM ' + @E + N'AcLocation l
WHERE l.AcCompanyID = @CompanyID
  AND (EXISTS (SELECT 1 FROM ' + @E + N'AcUserDefaultLocation u
               WHERE u.AcUserID = @UserID AND u.IsEnableAccessAllLocation = ''Y'')
       OR EXISTS (SELECT 1 FROM ' + @E + N'AcUserLocationAs a
                  WHERE a.AcUserID = @UserID AND a.AcLocationID = l.AcLocationID AND a.IsAllow = ''Y''))
ORDER BY l.AcLocationID';
    EXEC sp_executesql @sql, N'@CompanyID nvarchar(50), @UserID nvarchar(50)', @CompanyID = @CompanyID, @UserID = @GalsaRoUserID;
END
