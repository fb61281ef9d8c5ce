-- Stand-in for the GalsaRo ERP database (part of stubs/GalsaRo, which stands in for the tenant's ERP
-- database): the supplier and customer document tables, and their columns, that the WelroNia sync,
-- resync and compare procedures (JalreTroInfrastructure/Persistence/Procedures) write and read.
-- Run after the other GalsaRo scripts, against the ERP database: it creates each table the other
-- scripts do not have and adds each column they lack, so it can run on either.
USE GalsaRoDemo;
GO
IF OBJECT_ID(N'AcSupPurchaseOrderReqM', N'U') IS NULL
    CREATE TABLE AcSupPurchaseOrderReqM (
        AcSupPurchaseOrderReqMID nvarchar(50) NOT NULL PRIMARY KEY
    );
IF COL_LENGTH(N'AcSupPurchaseOrderReqM', N'AcCompanyID') IS NULL ALTER TABLE AcSupPurchaseOrderReqM ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqM', N'AcLocationID') IS NULL ALTER TABLE AcSupPurchaseOrderReqM ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqM', N'DocumentDate') IS NULL ALTER TABLE AcSupPurchaseOrderReqM ADD DocumentDate datetime NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqM', N'DeliveryDate') IS NULL ALTER TABLE AcSupPurchaseOrderReqM ADD DeliveryDate datetime NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqM', N'AcSupPORequestorID') IS NULL ALTER TABLE AcSupPurchaseOrderReqM ADD AcSupPORequestorID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqM', N'AcStockDepartmentID') IS NULL ALTER TABLE AcSupPurchaseOrderReqM ADD AcStockDepartmentID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqM', N'RefDocumentNo') IS NULL ALTER TABLE AcSupPurchaseOrderReqM ADD RefDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqM', N'Remark') IS NULL ALTER TABLE AcSupPurchaseOrderReqM ADD Remark nvarchar(max) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqM', N'CreateBy') IS NULL ALTER TABLE AcSupPurchaseOrderReqM ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqM', N'CreateDate') IS NULL ALTER TABLE AcSupPurchaseOrderReqM ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcSupPurchaseOrderReqD', N'U') IS NULL
    CREATE TABLE AcSupPurchaseOrderReqD (
        AcSupPurchaseOrderReqDID nvarchar(50) NOT NULL PRIMARY KEY,
        AcSupPurchaseOrderReqMID nvarchar(50) NOT NULL
    );
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'AcSupPurchaseOrderReqMID') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD AcSupPurchaseOrderReqMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'ItemNo') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD ItemNo int NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'AcCompanyID') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'AcLocationID') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'AcStockID') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD AcStockID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'AcStockUOMID') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD AcStockUOMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'StockBarcode') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD StockBarcode nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'ItemQuantity') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD ItemQuantity decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'ItemRemark1') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD ItemRemark1 nvarchar(max) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'CreateBy') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderReqD', N'CreateDate') IS NULL ALTER TABLE AcSupPurchaseOrderReqD ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcSupPurchaseOrderM', N'U') IS NULL
    CREATE TABLE AcSupPurchaseOrderM (
        AcSupPurchaseOrderMID nvarchar(50) NOT NULL PRIMARY KEY
    );
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'AcCompanyID') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'AcSupplierID') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD AcSupplierID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'AcLocationID') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'DocumentDate') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD DocumentDate datetime NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'DeliveryDate') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD DeliveryDate datetime NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'AcTermID') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD AcTermID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'AcCurrencyID') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD AcCurrencyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'CurrencyRate') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD CurrencyRate decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'AcStockDepartmentID') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD AcStockDepartmentID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'IsConsignmentINStockOnly') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD IsConsignmentINStockOnly nvarchar(1) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ApprovalStatus') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ApprovalStatus nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'DocumentFinalAmount') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD DocumentFinalAmount decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'DocumentLocalFinalAmount') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD DocumentLocalFinalAmount decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToShipVia') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToShipVia nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToAddress1') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToAddress1 nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToAddress2') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToAddress2 nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToAddress3') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToAddress3 nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToAddress4') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToAddress4 nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToPhone1') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToPhone1 nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToPhone2') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToPhone2 nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToFax') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToFax nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToContact1') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToContact1 nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToContact2') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToContact2 nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'ShipToAttention') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD ShipToAttention nvarchar(200) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'RefDocumentNo') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD RefDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'Remark') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD Remark nvarchar(max) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'CreateBy') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderM', N'CreateDate') IS NULL ALTER TABLE AcSupPurchaseOrderM ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcSupPurchaseOrderD', N'U') IS NULL
    CREATE TABLE AcSupPurchaseOrderD (
        AcSupPurchaseOrderDID nvarchar(50) NOT NULL PRIMARY KEY,
        AcSupPurchaseOrderMID nvarchar(50) NOT NULL
    );
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'AcSupPurchaseOrderMID') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD AcSupPurchaseOrderMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'ItemNo') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD ItemNo int NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'AcCompanyID') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'AcLocationID') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'AcStockID') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD AcStockID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'AcStockUOMID') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD AcStockUOMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'StockBarcode') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD StockBarcode nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'ItemUnitPrice') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD ItemUnitPrice decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'ItemQuantity') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD ItemQuantity decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'ItemTotalPrice') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD ItemTotalPrice decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'ItemTotalPriceWithGST') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD ItemTotalPriceWithGST decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'ItemCurrencyRate') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD ItemCurrencyRate decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'ItemLocalTotalPriceWithGST') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD ItemLocalTotalPriceWithGST decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'MatchType') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD MatchType nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'MatchDocumentNo') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD MatchDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'MatchItemNo') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD MatchItemNo int NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'ItemRemark1') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD ItemRemark1 nvarchar(max) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'CreateBy') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupPurchaseOrderD', N'CreateDate') IS NULL ALTER TABLE AcSupPurchaseOrderD ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcSupGoodsReceiveNoteM', N'U') IS NULL
    CREATE TABLE AcSupGoodsReceiveNoteM (
        AcSupGoodsReceiveNoteMID nvarchar(50) NOT NULL PRIMARY KEY
    );
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'AcCompanyID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'AcSupplierID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD AcSupplierID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'AcLocationID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'DocumentDate') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD DocumentDate datetime NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'AcTermID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD AcTermID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'AcCurrencyID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD AcCurrencyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'CurrencyRate') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD CurrencyRate decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'AcStockDepartmentID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD AcStockDepartmentID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'SupplierDONumber') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD SupplierDONumber nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'IsConsignmentINStockOnly') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD IsConsignmentINStockOnly nvarchar(1) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'AcSupGoodsReceiveRecordMID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD AcSupGoodsReceiveRecordMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'SupplierInvoiceNumber') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD SupplierInvoiceNumber nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'SupplierInvoiceDate') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD SupplierInvoiceDate datetime NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'DocumentFinalAmount') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD DocumentFinalAmount decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'RefDocumentNo') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD RefDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'Remark') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD Remark nvarchar(max) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'CreateBy') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteM', N'CreateDate') IS NULL ALTER TABLE AcSupGoodsReceiveNoteM ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcSupGoodsReceiveNoteD', N'U') IS NULL
    CREATE TABLE AcSupGoodsReceiveNoteD (
        AcSupGoodsReceiveNoteDID nvarchar(50) NOT NULL PRIMARY KEY,
        AcSupGoodsReceiveNoteMID nvarchar(50) NOT NULL
    );
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'AcSupGoodsReceiveNoteMID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD AcSupGoodsReceiveNoteMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'ItemNo') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD ItemNo int NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'AcCompanyID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'AcLocationID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'AcStockID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD AcStockID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'AcStockUOMID') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD AcStockUOMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'StockBarcode') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD StockBarcode nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'ItemUnitPrice') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD ItemUnitPrice decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'ItemQuantity') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD ItemQuantity decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'ItemTotalPrice') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD ItemTotalPrice decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'IsFOC') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD IsFOC nvarchar(1) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'MatchType') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD MatchType nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'MatchDocumentNo') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD MatchDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'MatchItemNo') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD MatchItemNo int NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'ItemRemark1') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD ItemRemark1 nvarchar(max) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'CreateBy') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveNoteD', N'CreateDate') IS NULL ALTER TABLE AcSupGoodsReceiveNoteD ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcSupGoodsReturnNoteM', N'U') IS NULL
    CREATE TABLE AcSupGoodsReturnNoteM (
        AcSupGoodsReturnNoteMID nvarchar(450) NOT NULL PRIMARY KEY
    );
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'AcCompanyID') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'AcSupplierID') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD AcSupplierID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'AcLocationID') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'DocumentDate') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD DocumentDate datetime NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'AcTermID') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD AcTermID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'AcCurrencyID') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD AcCurrencyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'CurrencyRate') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD CurrencyRate decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'AcStockDepartmentID') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD AcStockDepartmentID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'IsConsignmentINStockOnly') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD IsConsignmentINStockOnly nvarchar(1) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'RefDocumentNo') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD RefDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'Remark') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD Remark nvarchar(max) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'CreateBy') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteM', N'CreateDate') IS NULL ALTER TABLE AcSupGoodsReturnNoteM ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcSupGoodsReturnNoteD', N'U') IS NULL
    CREATE TABLE AcSupGoodsReturnNoteD (
        AcSupGoodsReturnNoteDID nvarchar(50) NOT NULL PRIMARY KEY,
        AcSupGoodsReturnNoteMID nvarchar(450) NOT NULL
    );
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'AcSupGoodsReturnNoteMID') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD AcSupGoodsReturnNoteMID nvarchar(450) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'ItemNo') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD ItemNo int NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'AcCompanyID') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'AcLocationID') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'AcStockID') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD AcStockID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'AcStockUOMID') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD AcStockUOMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'StockBarcode') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD StockBarcode nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'ItemQuantity') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD ItemQuantity decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'MatchType') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD MatchType nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'MatchDocumentNo') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD MatchDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'MatchItemNo') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD MatchItemNo int NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'ItemRemark1') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD ItemRemark1 nvarchar(max) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'CreateBy') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReturnNoteD', N'CreateDate') IS NULL ALTER TABLE AcSupGoodsReturnNoteD ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcSupGoodsReceiveRecordM', N'U') IS NULL
    CREATE TABLE AcSupGoodsReceiveRecordM (
        AcSupGoodsReceiveRecordMID nvarchar(50) NOT NULL PRIMARY KEY
    );
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'AcCompanyID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'AcSupplierID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD AcSupplierID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'AcLocationID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'DocumentDate') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD DocumentDate datetime NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'AcTermID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD AcTermID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'AcCurrencyID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD AcCurrencyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'CurrencyRate') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD CurrencyRate decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'AcStockDepartmentID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD AcStockDepartmentID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'VehicleNumber') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD VehicleNumber nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'DocumentFinalAmount') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD DocumentFinalAmount decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'DocumentLocalFinalAmount') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD DocumentLocalFinalAmount decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'AcSupPurchaseOrderMID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD AcSupPurchaseOrderMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'SupplierDONumber') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD SupplierDONumber nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'SupplierInvoiceNumber') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD SupplierInvoiceNumber nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'SupplierInvoiceDate') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD SupplierInvoiceDate datetime NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'RefDocumentNo') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD RefDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'Remark') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD Remark nvarchar(max) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'CreateBy') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordM', N'CreateDate') IS NULL ALTER TABLE AcSupGoodsReceiveRecordM ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcSupGoodsReceiveRecordD', N'U') IS NULL
    CREATE TABLE AcSupGoodsReceiveRecordD (
        AcSupGoodsReceiveRecordDID nvarchar(50) NOT NULL PRIMARY KEY,
        AcSupGoodsReceiveRecordMID nvarchar(50) NOT NULL
    );
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'AcSupGoodsReceiveRecordMID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD AcSupGoodsReceiveRecordMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'ItemNo') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD ItemNo int NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'AcCompanyID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'AcLocationID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'AcSupPurchaseOrderMID') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD AcSupPurchaseOrderMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'SupplierDONumber') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD SupplierDONumber nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'SupplierInvoiceNumber') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD SupplierInvoiceNumber nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'SupplierInvoiceDate') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD SupplierInvoiceDate datetime NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'ItemTotalPriceWithGST') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD ItemTotalPriceWithGST decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'ItemCurrencyRate') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD ItemCurrencyRate decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'ItemLocalTotalPriceWithGST') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD ItemLocalTotalPriceWithGST decimal(19, 4) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'MatchType') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD MatchType nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'MatchDocumentNo') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD MatchDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'ItemRemark1') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD ItemRemark1 nvarchar(max) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'CreateBy') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcSupGoodsReceiveRecordD', N'CreateDate') IS NULL ALTER TABLE AcSupGoodsReceiveRecordD ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcCusDeliveryOrderM', N'U') IS NULL
    CREATE TABLE AcCusDeliveryOrderM (
        AcCusDeliveryOrderMID nvarchar(50) NOT NULL PRIMARY KEY
    );
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'AcCompanyID') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'AcCustomerID') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD AcCustomerID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'AcSalesmanID') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD AcSalesmanID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'AcLocationID') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'DocumentDate') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD DocumentDate datetime NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'DeliveryDate') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD DeliveryDate datetime NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'AcTermID') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD AcTermID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'AcCurrencyID') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD AcCurrencyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'CurrencyRate') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD CurrencyRate decimal(19, 4) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'IsConsignmentINStockOnly') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD IsConsignmentINStockOnly nvarchar(1) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'DocumentFinalAmount') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD DocumentFinalAmount decimal(19, 4) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToRemark') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToRemark nvarchar(max) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToShipVia') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToShipVia nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToAddress1') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToAddress1 nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToAddress2') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToAddress2 nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToAddress3') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToAddress3 nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToAddress4') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToAddress4 nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToPhone1') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToPhone1 nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToPhone2') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToPhone2 nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToFax') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToFax nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToContact1') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToContact1 nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToContact2') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToContact2 nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'ShipToAttention') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD ShipToAttention nvarchar(200) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'RefDocumentNo') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD RefDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'Remark') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD Remark nvarchar(max) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'CreateBy') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderM', N'CreateDate') IS NULL ALTER TABLE AcCusDeliveryOrderM ADD CreateDate datetime NULL;
GO
IF OBJECT_ID(N'AcCusDeliveryOrderD', N'U') IS NULL
    CREATE TABLE AcCusDeliveryOrderD (
        AcCusDeliveryOrderDID nvarchar(50) NOT NULL PRIMARY KEY,
        AcCusDeliveryOrderMID nvarchar(50) NOT NULL
    );
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'AcCusDeliveryOrderMID') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD AcCusDeliveryOrderMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'ItemNo') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD ItemNo int NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'AcCompanyID') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD AcCompanyID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'AcLocationID') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD AcLocationID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'AcStockID') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD AcStockID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'AcStockUOMID') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD AcStockUOMID nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'StockBarcode') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD StockBarcode nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'ItemQuantity') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD ItemQuantity decimal(19, 4) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'MatchType') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD MatchType nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'MatchDocumentNo') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD MatchDocumentNo nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'MatchItemNo') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD MatchItemNo int NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'ItemRemark1') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD ItemRemark1 nvarchar(max) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'CreateBy') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD CreateBy nvarchar(50) NULL;
IF COL_LENGTH(N'AcCusDeliveryOrderD', N'CreateDate') IS NULL ALTER TABLE AcCusDeliveryOrderD ADD CreateDate datetime NULL;
GO
