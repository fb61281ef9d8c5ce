CREATE OR ALTER PROCEDURE DYM_GetCusSalesOrderMList
    @ConnectionID nvarchar(50),
    @CustomerID nvarchar(50)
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

    -- Sales orders of the customer with a line not yet fully delivered: matched by ERP delivery
    -- order or invoice lines, or by terminal delivery order lines not yet synced.
    DECLARE @sql nvarchar(max) = N'
SELECT m.AcCusSalesOrderMID, m.DocumentDate, m.RefDocumentNo, m.AcCustomerID, c.AcCustomerName,
       m.AcSalesmanID, sm.AcSalesmanName, m.AcLocationID, m.AcCusSalesOrderMID AS DocumentMID
FROM ' + @E + N'AcCusSalesOrderM m
LEFT JOIN ' + @E + N'AcCustomer c ON c.AcCustomerID = m.AcCustomerID
LEFT JOIN ' + @E + N'AcSalesman sm ON sm.AcSalesmanID = m.AcSalesmanID
WHERE m.AcCompanyID = @CompanyID AND m.AcCustomerID = @CustomerID AND ISNULL(m.IsCancel, ''N'') = ''N''
  AND EXISTS (SELECT 1 FROM ' + @E + N'AcCusSalesOrderD d
              LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcCusDeliveryOrderD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcCusInvoiceD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaCusDeliveryOrderD od JOIN AcWelroNiaCusDeliveryOrderM om ON om.AcWelroNiaCusDeliveryOrderMID = od.AcWelroNiaCusDeliveryOrderMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcCusSalesOrderMID AND mt.MatchItemNo = d.ItemNo
              WHERE d.AcCusSalesOrderMID = m.AcCusSalesOrderMID AND d.ItemQuantity > ISNULL(mt.Qty, 0))
ORDER BY m.DocumentDate, m.AcCusSalesOrderMID';
    EXEC sp_executesql @sql, N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @CustomerID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @CustomerID = @CustomerID;
END
