-- Runs DYM_SyncSysSettings for every settings row of an enabled WelroNia connection whose ERP database exists (Hangfire job SyncAllSettingsList).
CREATE OR ALTER PROCEDURE DYM_SyncAllSysSettingsList
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Rows TABLE (RowNo int IDENTITY(1, 1), SettingID nvarchar(50), ConnectionID nvarchar(50), Erp nvarchar(128));
    INSERT INTO @Rows (SettingID, ConnectionID, Erp)
    SELECT s.AcWelroNiaSysSettingID, s.AcWelroNiaConnectionID, c.GalsaroName
    FROM AcWelroNiaSysSettings s JOIN AcWelroNiaConnections c ON c.AcWelroNiaConnectionID = s.AcWelroNiaConnectionID
    WHERE c.Enabled = 1;

    DECLARE @i int = 1, @n int = (SELECT COUNT(*) FROM @Rows), @SettingID nvarchar(50), @ConnectionID nvarchar(50), @Erp nvarchar(128);
    WHILE @i <= @n
    BEGIN
        SELECT @SettingID = SettingID, @ConnectionID = ConnectionID, @Erp = Erp FROM @Rows WHERE RowNo = @i;
        IF DB_ID(@Erp) IS NOT NULL
            EXEC DYM_SyncSysSettings @SettingID, @ConnectionID;
        SET @i = @i + 1;
    END
END
