CREATE OR ALTER PROCEDURE DYM_GetStockTransitMList
    @ConnectionID nvarchar(50),
    @LocationToID nvarchar(50)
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

    -- Stock transits bound for the location with a line not yet fully received: matched by ERP
    -- stock transfer or transit lines, or by terminal ones not yet synced.
    DECLARE @sql nvarchar(max) = N'
SELECT m.AcStockTransitMID, m.AcLocationFromID, m.AcLocationToID, m.RefDocumentNo, m.DocumentDate,
       m.AcStockTransitMID AS DocumentMID
FROM ' + @E + N'AcStockTransitM m
WHERE m.AcCompanyID = @CompanyID AND m.AcLocationToID = @LocationToID
  AND EXISTS (SELECT 1 FROM ' + @E + N'AcStockTransitD d
              LEFT JOIN (SELECT MatchDocumentNo, MatchItemNo, SUM(Qty) AS Qty FROM (
            SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcStockTransferD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT MatchDocumentNo, MatchItemNo, ItemQuantity AS Qty FROM ' + @E + N'AcStockTransitD WHERE MatchDocumentNo IS NOT NULL AND MatchDocumentNo <> ''''
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaStockTransferD od JOIN AcWelroNiaStockTransferM om ON om.AcWelroNiaStockTransferMID = od.AcWelroNiaStockTransferMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID
            UNION ALL SELECT od.MatchDocumentNo, od.MatchItemNo, od.Quantity FROM AcWelroNiaStockTransitD od JOIN AcWelroNiaStockTransitM om ON om.AcWelroNiaStockTransitMID = od.AcWelroNiaStockTransitMID
                  WHERE od.IsMatch = 1 AND od.DeletedOn IS NULL AND om.DeletedOn IS NULL AND om.PostDate IS NULL
                    AND om.Status <> 2 AND om.AcWelroNiaConnectionID = @ConnectionID) x
      GROUP BY MatchDocumentNo, MatchItemNo) mt ON mt.MatchDocumentNo = d.AcStockTransitMID AND mt.MatchItemNo = d.ItemNo
              WHERE d.AcStockTransitMID = m.AcStockTransitMID AND d.ItemQuantity > ISNULL(mt.Qty, 0))
ORDER BY m.DocumentDate, m.AcStockTransitMID';
    EXEC sp_executesql @sql, N'@ConnectionID nvarchar(50), @CompanyID nvarchar(50), @LocationToID nvarchar(50)',
        @ConnectionID = @ConnectionID, @CompanyID = @CompanyID, @LocationToID = @LocationToID;
END
