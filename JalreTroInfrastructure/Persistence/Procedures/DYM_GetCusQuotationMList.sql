CREATE OR ALTER PROCEDURE DYM_GetCusQuotationMList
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

    -- Quotations of the customer with a line not yet fully taken up: matched by ERP sales order,
    -- delivery order or invoice lines, or by terminal delivery order lines not yet synced.
    DECLARE @sql nvarchar(max) = N'
SELECT m.AcCusQuotationMID, m.DocumentDate, m.RefDocumentNo, m.AcCustomerID, m.AcLocationID,
       m.AcCusQuotationMID AS DocumentMID
FROM ' + @E + N'AcCusQuotationM m
WHERE m.AcCompanyID = @CompanyID AND m.AcCustomerID = @CustomerID AND ISNULL(m.IsCancel, ''N'') = ''N''
  AND EXISTS (SELECT 1 FROM ' + @E + N'AcCusQuotationD d
              LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcCusSalesOrderD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcCusDeliveryOrderD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcCusInvoiceD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaCusDeliveryOrderD od JOIN AcWelroNiaCusDeliveryOrderM om ON om.AcWelroNiaCusDeliveryOrderMID = od.AcWelroNiaCusDeliveryOrderMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcCusQuotationMID AND mt.MatchItemNo = d.ItemNo
              WHERE d.AcCusQuotationMID = m.AcCusQuotationMID AND d.ItemQuantity > ISNULL(mt.Qty, 0))
ORDER BY m.DocumentDate, m.AcCusQuotationMID';
    EXEC sp_executesql @sql, N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @CustomerID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @CustomerID = @CustomerID;
END
