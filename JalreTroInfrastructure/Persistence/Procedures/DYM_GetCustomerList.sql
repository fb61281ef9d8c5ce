CREATE OR ALTER PROCEDURE DYM_GetCustomerList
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
SELECT c.AcCustomerID, c.AcCustomerName, c.AcSalesmanID, c.AcTermID, c.AcCusGroupID, c.AcCusUDGroupID,
       c.AcCurrencyID, CAST(ISNULL(cur.CurrencyRate, 1) AS decimal(19, 8)) AS CurrencyRate,
       c.BillingAddress1, c.BillingAddress2, c.BillingAddress3, c.BillingAddress4,
       c.BillingTel1, c.BillingTel2, c.BillingFax1, c.BillingContact1, c.BillingContact2
FROM ' + @E + N'AcCustomer c
LEFT JOIN ' + @E + N'AcCurrency cur ON cur.AcCurrencyID = c.AcCurrencyID
WHERE ISNULL(c.IsActive, ''Y'') = ''Y''
ORDER BY c.AcCustomerID';
    EXEC sp_executesql @sql;
END
