-- Stand-in for the ERP (GalsaRo) database: the inventory document tables the project's WelroNia_*
-- stock procedures write (stock adjustment, stock take, stock transfer, stock transit) and the stock
-- balances they move. Only the columns those procedures use. Each table is created only where the
-- main ERP scripts have not created it already. Run after the other scripts, in the ERP database.

IF OBJECT_ID(N'dbo.AcStockAdjustmentType') IS NULL
CREATE TABLE dbo.AcStockAdjustmentType (
    AcStockAdjustmentTypeID nvarchar(20) NOT NULL PRIMARY KEY,
    AcStockAdjustmentTypeDesc nvarchar(100) NULL,
    PlusMinus nvarchar(1) NOT NULL,
    AdjustmentFactor int NOT NULL
);
GO
IF OBJECT_ID(N'dbo.AcStockBalanceCompany') IS NULL
CREATE TABLE dbo.AcStockBalanceCompany (
    AcStockID nvarchar(30) NOT NULL,
    AcStockUOMID nvarchar(20) NOT NULL,
    AcCompanyID nvarchar(20) NOT NULL,
    BalanceQuantity decimal(18, 4) NOT NULL,
    PRIMARY KEY (AcStockID, AcStockUOMID, AcCompanyID)
);
GO
IF OBJECT_ID(N'dbo.AcStockBalanceLocation') IS NULL
CREATE TABLE dbo.AcStockBalanceLocation (
    AcStockID nvarchar(30) NOT NULL,
    AcStockUOMID nvarchar(20) NOT NULL,
    AcLocationID nvarchar(20) NOT NULL,
    BalanceQuantity decimal(18, 4) NOT NULL,
    PRIMARY KEY (AcStockID, AcStockUOMID, AcLocationID)
);
GO
IF OBJECT_ID(N'dbo.AcStockAdjustmentM') IS NULL
CREATE TABLE dbo.AcStockAdjustmentM (
    AcStockAdjustmentMID nvarchar(20) NOT NULL PRIMARY KEY,
    AcCompanyID nvarchar(20) NOT NULL,
    DocumentDate datetime NOT NULL,
    AcLocationID nvarchar(20) NOT NULL,
    AcStockDepartmentID nvarchar(20) NULL,
    RefDocumentNo nvarchar(50) NULL,
    DocumentRemark nvarchar(max) NULL,
    IsPendingApproval nvarchar(1) NOT NULL,
    CreateBy nvarchar(256) NULL,
    CreateDate datetime NOT NULL
);
GO
IF OBJECT_ID(N'dbo.AcStockAdjustmentD') IS NULL
CREATE TABLE dbo.AcStockAdjustmentD (
    AcStockAdjustmentDID nvarchar(50) NOT NULL PRIMARY KEY,
    AcStockAdjustmentMID nvarchar(20) NOT NULL,
    ItemNo int NOT NULL,
    AcStockID nvarchar(30) NOT NULL,
    AcStockUOMID nvarchar(20) NOT NULL,
    AcStockAdjustmentTypeID nvarchar(20) NULL,
    ItemQuantity decimal(18, 4) NOT NULL,
    ItemRemark1 nvarchar(max) NULL
);
GO
IF OBJECT_ID(N'dbo.AcStockTakeM') IS NULL
CREATE TABLE dbo.AcStockTakeM (
    AcStockTakeMID nvarchar(20) NOT NULL PRIMARY KEY,
    AcCompanyID nvarchar(20) NOT NULL,
    DocumentDate datetime NOT NULL,
    AcLocationID nvarchar(20) NOT NULL,
    RefDocumentNo nvarchar(50) NULL,
    DocumentRemark nvarchar(max) NULL,
    IsHold nvarchar(1) NOT NULL,
    CreateBy nvarchar(256) NULL,
    CreateDate datetime NOT NULL
);
GO
IF OBJECT_ID(N'dbo.AcStockTakeD') IS NULL
CREATE TABLE dbo.AcStockTakeD (
    AcStockTakeDID nvarchar(50) NOT NULL PRIMARY KEY,
    AcStockTakeMID nvarchar(20) NOT NULL,
    ItemNo int NOT NULL,
    AcStockID nvarchar(30) NOT NULL,
    AcStockUOMID nvarchar(20) NOT NULL,
    StockBarcode nvarchar(50) NULL,
    ItemQuantity decimal(18, 4) NOT NULL,
    ItemRemark1 nvarchar(max) NULL
);
GO
IF OBJECT_ID(N'dbo.AcStockTransferM') IS NULL
CREATE TABLE dbo.AcStockTransferM (
    AcStockTransferMID nvarchar(20) NOT NULL PRIMARY KEY,
    AcCompanyID nvarchar(20) NOT NULL,
    DocumentDate datetime NOT NULL,
    AcLocationFromID nvarchar(20) NOT NULL,
    AcLocationToID nvarchar(20) NOT NULL,
    RefDocumentNo nvarchar(50) NULL,
    DocumentRemark nvarchar(max) NULL,
    CreateBy nvarchar(256) NULL,
    CreateDate datetime NOT NULL
);
GO
IF OBJECT_ID(N'dbo.AcStockTransferD') IS NULL
CREATE TABLE dbo.AcStockTransferD (
    AcStockTransferDID nvarchar(50) NOT NULL PRIMARY KEY,
    AcStockTransferMID nvarchar(20) NOT NULL,
    ItemNo int NOT NULL,
    AcStockID nvarchar(30) NOT NULL,
    AcStockUOMID nvarchar(20) NOT NULL,
    StockBarcode nvarchar(50) NULL,
    ItemQuantity decimal(18, 4) NOT NULL,
    ItemRemark1 nvarchar(max) NULL,
    MatchType nvarchar(50) NULL,
    MatchDocumentNo nvarchar(50) NULL,
    MatchItemNo int NOT NULL
);
GO
IF OBJECT_ID(N'dbo.AcStockTransitM') IS NULL
CREATE TABLE dbo.AcStockTransitM (
    AcStockTransitMID nvarchar(20) NOT NULL PRIMARY KEY,
    AcCompanyID nvarchar(20) NOT NULL,
    DocumentDate datetime NOT NULL,
    AcLocationFromID nvarchar(20) NOT NULL,
    AcLocationToID nvarchar(20) NOT NULL,
    AcLocationTransitID nvarchar(20) NOT NULL,
    RefDocumentNo nvarchar(50) NULL,
    DocumentRemark nvarchar(max) NULL,
    CreateBy nvarchar(256) NULL,
    CreateDate datetime NOT NULL
);
GO
IF OBJECT_ID(N'dbo.AcStockTransitD') IS NULL
CREATE TABLE dbo.AcStockTransitD (
    AcStockTransitDID nvarchar(50) NOT NULL PRIMARY KEY,
    AcStockTransitMID nvarchar(20) NOT NULL,
    ItemNo int NOT NULL,
    AcStockID nvarchar(30) NOT NULL,
    AcStockUOMID nvarchar(20) NOT NULL,
    StockBarcode nvarchar(50) NULL,
    ItemQuantity decimal(18, 4) NOT NULL,
    ItemRemark1 nvarchar(max) NULL,
    MatchType nvarchar(50) NULL,
    MatchDocumentNo nvarchar(50) NULL,
    MatchItemNo int NOT NULL
);
GO
