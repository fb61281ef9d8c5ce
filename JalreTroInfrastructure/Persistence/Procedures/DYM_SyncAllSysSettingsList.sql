-- Runs DYM_SyncSysSettings for every settings row of an enabled WelroNia connection whose ERP database exists (Hangfire job SyncAllSettingsList).
CREATE OR ALTER PROCEDURE DYM_SyncAllSysSettingsList
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Rows TABLE (RowNo int IDENTITY(1, 1), SettingID nvarchar(50), ConnectionID nvarchar(50));
    INSERT INTO @Rows (SettingID, ConnectionID)
    SELECT s.AcWelroNiaSysSettingID, s.AcWelroNiaConnectionID
    FROM AcWelroNiaSysSettings s JOIN AcWelroNiaConnections c ON c.AcWelroNiaConnectionID = s.AcWelroNiaConnectionID
    WHERE c.Enabled = 1 AND DB_ID(c.GalsaroName) IS NOT NULL;

    DECLARE @i int = 1, @n int = (SELECT COUNT(*) FROM @Rows), @SettingID nvarchar(50), @ConnectionID nvarchar(50);
    WHILE @i <= @n
    BEGIN
        SELECT @SettingID = SettingID, @ConnectionID = ConnectionID FROM @Rows WHERE RowNo = @i;
        EXEC DYM_SyncSysSettings @SettingID, @ConnectionID;
        SET @i = @i + 1;
    END
END
