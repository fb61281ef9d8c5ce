-- The project's copy of the ERP masters the terminal's uploads are checked against (WelroNiaService.CheckIDExistsAsync:
-- a row of AcDYM<Name> keyed AcDYM<Name>ID; the stock transit upload looks stocks and UOMs up by their code too).
-- Created here when missing; filled per WelroNia connection from its ERP database: stocks and UOMs by
-- DYM_SyncStockList, locations, stock departments and PO requestors by DYM_SyncSysSettings.
IF OBJECT_ID(N'AcDYMStock', N'U') IS NULL
    CREATE TABLE AcDYMStock (
        AcWelroNiaConnectionID nvarchar(50) NOT NULL,
        AcDYMStockID nvarchar(50) NOT NULL,
        AcDYMStockCode nvarchar(50) NOT NULL,
        PRIMARY KEY (AcWelroNiaConnectionID, AcDYMStockID));
IF OBJECT_ID(N'AcDYMUOM', N'U') IS NULL
    CREATE TABLE AcDYMUOM (
        AcWelroNiaConnectionID nvarchar(50) NOT NULL,
        AcDYMUOMID nvarchar(50) NOT NULL,
        AcDYMUOMCode nvarchar(50) NOT NULL,
        PRIMARY KEY (AcWelroNiaConnectionID, AcDYMUOMID));
IF OBJECT_ID(N'AcDYMLocation', N'U') IS NULL
    CREATE TABLE AcDYMLocation (
        AcWelroNiaConnectionID nvarchar(50) NOT NULL,
        AcDYMLocationID nvarchar(50) NOT NULL,
        PRIMARY KEY (AcWelroNiaConnectionID, AcDYMLocationID));
IF OBJECT_ID(N'AcDYMStockDepartment', N'U') IS NULL
    CREATE TABLE AcDYMStockDepartment (
        AcWelroNiaConnectionID nvarchar(50) NOT NULL,
        AcDYMStockDepartmentID nvarchar(50) NOT NULL,
        PRIMARY KEY (AcWelroNiaConnectionID, AcDYMStockDepartmentID));
IF OBJECT_ID(N'AcDYMSupPORequestor', N'U') IS NULL
    CREATE TABLE AcDYMSupPORequestor (
        AcWelroNiaConnectionID nvarchar(50) NOT NULL,
        AcDYMSupPORequestorID nvarchar(50) NOT NULL,
        PRIMARY KEY (AcWelroNiaConnectionID, AcDYMSupPORequestorID));
