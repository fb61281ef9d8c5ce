-- Creates the document-number series (AcWelroNiaSysDocNo) of a new WelroNia connection: one row per document type
-- and ERP location of the company (read from the connection's ERP database), the first location's row the default.
-- With no location found, one default row per document type with no location. Rows that exist are kept.
-- Raises an error when the connection's ERP database does not exist.
CREATE OR ALTER PROCEDURE WelroNia_GenSysDocNoList
    @ConnectionID nvarchar(50) = NULL,
    @CompanyID nvarchar(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Erp nvarchar(128);
    SELECT @Erp = GalsaroName FROM AcWelroNiaConnections WHERE AcWelroNiaConnectionID = @ConnectionID;
    IF @ConnectionID IS NULL OR @Erp IS NULL
        RETURN;
    IF DB_ID(@Erp) IS NULL
        THROW 50000, N'The ERP database of the WelroNia connection was not found.', 1;

    DECLARE @Types TABLE (DocType nvarchar(50), Prefix nvarchar(10));
    INSERT INTO @Types (DocType, Prefix) VALUES
        ('STOCK ADJUSTMENT', 'SA'), ('STOCK ADJUSTMENT APPROVAL', 'SAA'), ('STOCK TAKE', 'ST'), ('STOCK TAKE CYCLE', 'STC'),
        ('STOCK TRANSFER', 'SF'), ('STOCK TRANSIT', 'SN'), ('GOOD RECEIVE NOTE', 'GRN'), ('GOOD RECEIVE NOTE APPROVAL', 'GRNA'),
        ('GOOD RETURN NOTE', 'GTN'), ('GOOD RETURN NOTE APPROVAL', 'GTNA'), ('GOOD RECEIVE RECORD', 'GRR'), ('PURCHASE ORDER', 'PO'),
        ('PURCHASE ORDER APPROVAL', 'POA'), ('PO REQUISITION', 'PR'), ('DELIVERY ORDER', 'DO'), ('DELIVERY ORDER APPROVAL', 'DOA');

    CREATE TABLE #Locations (RowNo int IDENTITY(1, 1), AcLocationID nvarchar(50));
    IF DB_ID(@Erp) IS NOT NULL
    BEGIN
        DECLARE @Sql nvarchar(max) = N'INSERT INTO #Locations (AcLocationID) SELECT AcLocationID FROM ' + QUOTENAME(@Erp)
            + N'.dbo.AcLocation WHERE AcCompanyID = @CompanyID ORDER BY AcLocationID;';
        EXEC sp_executesql @Sql, N'@CompanyID nvarchar(50)', @CompanyID = @CompanyID;
    END
    IF NOT EXISTS (SELECT 1 FROM #Locations)
        INSERT INTO #Locations (AcLocationID) VALUES ('');

    INSERT INTO AcWelroNiaSysDocNo (AcWelroNiaSysDocNoID, AcWelroNiaConnectionID, AcDYMCompanyID, AcLocationID, DocType, Prefix, LastNumber, Digits, Suffix, IsDefault, ConcurrencyStamp)
    SELECT UPPER(CAST(NEWID() AS nvarchar(36))), @ConnectionID, UPPER(@CompanyID), UPPER(l.AcLocationID), t.DocType,
           t.Prefix + CASE WHEN l.AcLocationID = '' THEN '' ELSE '-' + UPPER(l.AcLocationID) END + '-', 0, 5, '',
           CASE WHEN l.RowNo = 1 THEN 1 ELSE 0 END, CAST(NEWID() AS nvarchar(36))
    FROM @Types t CROSS JOIN #Locations l
    WHERE NOT EXISTS (SELECT 1 FROM AcWelroNiaSysDocNo d WHERE d.AcWelroNiaConnectionID = @ConnectionID AND d.DocType = t.DocType
                      AND d.AcLocationID = UPPER(l.AcLocationID));
    DROP TABLE #Locations;
END
