-- Runs DYM_SyncStockList for every enabled WelroNia connection whose ERP database exists (Hangfire job SyncAllStockList).
CREATE OR ALTER PROCEDURE DYM_SyncAllStockList
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Rows TABLE (RowNo int IDENTITY(1, 1), ConnectionID nvarchar(50), Erp nvarchar(128));
    INSERT INTO @Rows (ConnectionID, Erp) SELECT AcWelroNiaConnectionID, GalsaroName FROM AcWelroNiaConnections WHERE Enabled = 1;
    DECLARE @Results TABLE (ActionType nvarchar(20), IsMasterBarcode bit, ItemCount int);

    DECLARE @i int = 1, @n int = (SELECT COUNT(*) FROM @Rows), @ConnectionID nvarchar(50), @Erp nvarchar(128);
    WHILE @i <= @n
    BEGIN
        SELECT @ConnectionID = ConnectionID, @Erp = Erp FROM @Rows WHERE RowNo = @i;
        IF DB_ID(@Erp) IS NOT NULL
            INSERT INTO @Results (ActionType, IsMasterBarcode, ItemCount) EXEC DYM_SyncStockList @ConnectionID;
        SET @i = @i + 1;
    END
END
