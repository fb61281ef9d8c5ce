CREATE OR ALTER PROCEDURE DYM_GetSupplierList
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
SELECT s.AcSupplierID, s.AcSupplierName, s.AcTermID, s.AcCurrencyID,
       CAST(ISNULL(cur.CurrencyRate, 1) AS decimal(19, 8)) AS CurrencyRate,
       s.AcSupGroupID, s.AcSupUDGroupID
FROM ' + @E + N'AcSupplier s
LEFT JOIN ' + @E + N'AcCurrency cur ON cur.AcCurrencyID = s.AcCurrencyID
ORDER BY s.AcSupplierID';
    EXEC sp_executesql @sql;
END
