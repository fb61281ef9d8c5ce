CREATE OR ALTER PROCEDURE DYM_GetStockDepartmentL2List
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

    -- Level-2 departments, each with its level-1 parent's description before its own.
    DECLARE @sql nvarchar(max) = N'
SELECT d.AcStockDepartmentID, d.AcStockDepartmentDesc,
       CASE WHEN p.AcStockDepartmentID IS NULL THEN d.AcStockDepartmentDesc
            ELSE p.AcStockDepartmentDesc + N'' > '' + d.AcStockDepartmentDesc END AS NodeLevelFullDescription
FROM ' + @E + N'AcStockDepartment d
LEFT JOIN ' + @E + N'AcStockDepartment p ON p.AcStockDepartmentID = d.AcStockDepartmentIDParentID
WHERE d.NodeLevel = 2 AND ISNULL(d.IsActive, ''Y'') = ''Y''
ORDER BY d.NodeOrderNo, d.AcStockDepartmentID';
    EXEC sp_executesql @sql;
END
