-- Stands in for the tenant's ERP database (GalsaRo): the two columns the project's WelroNia_* stock
-- procedures write beyond 01_tables.sql: whether a stock adjustment awaits approval (its stock does not
-- move until then) and whether a stock take is on hold (its counts are not applied until processed);
-- and the company's default location (AcCompanySystemSetting.AcLocationID), which DYM_SyncSysSettings
-- takes as the location the connection's stock adjustments are booked to.
-- Loaded by stubs/GalsaRo (GalsaRoLoader) after the other scripts.
USE GalsaRoDemo;
GO
IF COL_LENGTH(N'dbo.AcStockAdjustmentM', N'IsPendingApproval') IS NULL
    ALTER TABLE AcStockAdjustmentM ADD IsPendingApproval nvarchar(1) NULL;
GO
IF COL_LENGTH(N'dbo.AcStockTakeM', N'IsHold') IS NULL
    ALTER TABLE AcStockTakeM ADD IsHold nvarchar(1) NULL;
GO
IF COL_LENGTH(N'dbo.AcCompanySystemSetting', N'AcLocationID') IS NULL
    ALTER TABLE AcCompanySystemSetting ADD AcLocationID nvarchar(50) NULL;
GO
UPDATE AcCompanySystemSetting SET AcLocationID = 'HQ-01' WHERE AcCompanyID = 'HQ';
GO
