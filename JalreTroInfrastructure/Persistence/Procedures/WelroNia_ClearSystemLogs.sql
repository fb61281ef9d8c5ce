-- Hangfire job ClearSystemLog (HangfireService.ClearSystemLog, daily): clears the system logs of past days.
-- Rows stamped before today (CreatedOn is stamped in UTC) are deleted from the API, app-login, audit and
-- exception logs; today's rows stay.
CREATE OR ALTER PROCEDURE [dbo].[WelroNia_ClearSystemLogs]
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @Today date = CAST(GETUTCDATE() AS date);

    DELETE FROM [dbo].[SysAPILogs] WHERE [CreatedOn] < @Today;
    DELETE FROM [dbo].[SysAppLoginLogs] WHERE [CreatedOn] < @Today;
    DELETE FROM [dbo].[SysAuditLogs] WHERE [CreatedOn] < @Today;
    DELETE FROM [dbo].[SysExceptionErrorLogs] WHERE [CreatedOn] < @Today;
END
