-- Stands in for the tenant's ERP database (GalsaRo): a small seed so every job has data. Loaded by stubs/GalsaRo (GalsaRoLoader).
-- Company HQ with locations HQ-01 and HQ-02; ERP users ADMIN (password Admin123) and USER01 (User123), their PwdLogin
-- encrypted as the code checks it (Triple DES CBC, PKCS7, Base64, with the key and IV that start.sh and .ci/run set).
-- Open documents (two of each kind the terminal matches against) keep a balance: lines matched by later documents
-- carry MatchType (the ERP document name without its M/D suffix), MatchDocumentNo and MatchItemNo.
USE GalsaRoDemo;
GO
INSERT INTO AcSystem (SystemVersion, SystemBuildNumber, SystemHotfixNumber) VALUES ('2025.4', '0001', '0000');
INSERT INTO AcSystemTellaNex (AcSystemID, SystemVersion, SystemBuildNumber, EditDate) VALUES ('TellaNex', '2025.4', '0001', '2026-01-01');
INSERT INTO AcEInvoiceAddressCountry (AcEInvoiceAddressCountryID, AcEInvoiceAddressCountryDesc) VALUES ('MYS', 'Malaysia');
INSERT INTO AcEInvoiceAddressState (AcEInvoiceAddressStateID, AcEInvoiceAddressStateDesc) VALUES ('10', 'Selangor'), ('14', 'Wilayah Persekutuan Kuala Lumpur');
INSERT INTO AcCurrency (AcCurrencyID, AcCurrencyDesc, CurrencySymbol, CurrencyRate) VALUES ('MYR', 'Ringgit Malaysia', 'RM', 1), ('USD', 'US Dollar', '$', 4.7);
INSERT INTO AcCompany (AcCompanyID, AcCompanyName, RegistrationNo, TaxGstRegistrationNo, Address1, Address2, Address3, Address4, Phone, Fax, Email, Website,
    ReportHeader, TaxSVTRegistrationNo, TaxSLTRegistrationNo, AcCurrencyID, EInvoiceRegName, EInvoiceRegTIN, EInvoiceRegType, EInvoiceRegNumber, EInvoiceRegNumber_BRN,
    EInvoiceIsMalaysian, EInvoiceRegSSTNumber, EInvoiceRegEmail, AcEInvoiceSupplierMSICID, EInvoiceRegBusinessActivityDescription, EInvoiceRegContactNumber,
    EInvoiceAddressLine0, EInvoiceAddressPostalZone, EInvoiceAddressCityName, AcEInvoiceAddressStateID, AcEInvoiceAddressCountryID)
VALUES ('HQ', 'Demo Trading Sdn Bhd', '201901000001', '', '1 Jalan Demo', 'Taman Contoh', '40000 Shah Alam', 'Selangor', '03-5500 0001', '03-5500 0002', 'office@demo.example', 'www.demo.example',
    'Demo Trading Sdn Bhd', '', 'W10-1900-32000001', 'MYR', 'Demo Trading Sdn Bhd', 'C20000000001', 'BRN', '201901000001', '201901000001',
    'Y', 'W10-1900-32000001', 'einvoice@demo.example', '46900', 'Wholesale trade', '0355000001', '1 Jalan Demo', '40000', 'Shah Alam', '10', 'MYS');
INSERT INTO AcLocation (AcLocationID, AcCompanyID, AcLocationDesc, AcLocationName, Address1, Address2, Address3, Address4, Phone1, Phone2, Fax, Contact1, Contact2, Attention,
    EInvoiceRegName, EInvoiceRegNumber, EInvoiceRegEmail, EInvoiceRegContactNumber, EInvoiceAddressLine0, EInvoiceAddressPostalZone, EInvoiceAddressCityName,
    AcEInvoiceAddressStateID, AcEInvoiceAddressCountryID, EInvoiceIsEnableSelfServicePortal, EInvoiceSelfServicePortalUrl, Stamp)
VALUES ('HQ-01', 'HQ', 'Main Warehouse', 'Main Warehouse', '1 Jalan Demo', 'Taman Contoh', '40000 Shah Alam', 'Selangor', '03-5500 0001', '', '03-5500 0002', 'Aminah', '', 'Store',
    'Demo Trading Sdn Bhd', '201901000001', 'einvoice@demo.example', '0355000001', '1 Jalan Demo', '40000', 'Shah Alam', '10', 'MYS', 'N', '', 0),
       ('HQ-02', 'HQ', 'Kuala Lumpur Branch', 'Kuala Lumpur Branch', '8 Jalan Cawangan', '', '50000 Kuala Lumpur', '', '03-2200 0001', '', '', 'Ravi', '', 'Branch',
    'Demo Trading Sdn Bhd', '201901000001', 'einvoice@demo.example', '0322000001', '8 Jalan Cawangan', '50000', 'Kuala Lumpur', '14', 'MYS', 'N', '', 0);
INSERT INTO AcAccountChart (AccountNo, AcCompanyID, AccountDesc, IsLeafNode, AcAccountSpecialTypeID, DisplaySeq, NodeOrderNo) VALUES
    ('300-000', 'HQ', 'Trade Debtors', 'Y', 'TD', 1, 1), ('400-000', 'HQ', 'Trade Creditors', 'Y', 'TC', 2, 2), ('500-000', 'HQ', 'Sales', 'Y', 'SL', 3, 3),
    ('510-000', 'HQ', 'Sales Return', 'Y', 'SL', 4, 4), ('600-000', 'HQ', 'Purchases', 'Y', 'PU', 5, 5), ('700-100', 'HQ', 'Sales Tax', 'Y', 'TX', 6, 6),
    ('700-200', 'HQ', 'Purchase Tax', 'Y', 'TX', 7, 7), ('800-000', 'HQ', 'Discount', 'Y', 'DS', 8, 8);
INSERT INTO AcCompanySystemSetting (AcCompanyID, AccountNoTradeDebtorControl, AccountNoSales, AccountNoSalesReturn, AccountNoSalesTax, AccountNoSalesDiscount,
    AccountNoGSTOutputControl, AcAccountDepartmentID, AcAccountJobID, IsEnableEInvoiceMYS, EInvoiceMYSEffectiveFromDate, EInvoiceMYSEffectiveToDate, EnableLocationControl,
    AccountNoTradeCreditorControl, AccountNoPurchaseDiscount, AccountNoPurchaseTax, AccountNoPurchase, AccountNoServiceChargeGST, AcLocationIDTransit,
    EnableStockControlByStockDepartment, CreateDate, EditDate)
VALUES ('HQ', '300-000', '500-000', '510-000', '700-100', '800-000', '700-100', '', '', 'Y', '2025-01-01', '2099-12-31', 'Y',
    '400-000', '800-000', '700-200', '600-000', '700-100', 'HQ-02', 'N', '2026-01-01', '2026-01-01');
-- Approval is on for purchase orders only (AcObjectID names the document)
INSERT INTO AcApprovalFlow (AcApprovalFlowID, AcCompanyID, AcObjectID, IsActive) VALUES ('AF-PO', 'HQ', 'AcSupPurchaseOrder', 'Y'), ('AF-DO', 'HQ', 'AcCusDeliveryOrder', 'N');
INSERT INTO AcFiscalMonth (YearMonthID, FiscalMonthDateFrom, FiscalMonthDateTo) VALUES (202611, '2026-11-01', '2026-11-30 23:59:59'), (202612, '2026-12-01', '2026-12-31 23:59:59'), (202701, '2027-01-01', '2027-01-31 23:59:59');

INSERT INTO AcUserGroup (AcUserGroupID, AcUserGroupDesc, CreateBy, CreateDate) VALUES ('ADMIN', 'Administrators', 'ADMIN', '2026-01-01'), ('CLERK', 'Store clerks', 'ADMIN', '2026-01-01');
INSERT INTO AcUser (AcUserID, AcUserName, PwdLogin, AcUserGroupID, CreateBy, CreateDate) VALUES
    ('ADMIN', 'Administrator', 'LeKeHCF22CDllbner9JnLw==', 'ADMIN', 'ADMIN', '2026-01-01'),
    ('USER01', 'Store Clerk One', '6xgFbu1wH9M=', 'CLERK', 'ADMIN', '2026-01-01');
INSERT INTO AcUserSystemSetting (AcUserID, AcCompanyID) VALUES ('ADMIN', 'HQ'), ('USER01', 'HQ');
INSERT INTO AcUserDefaultLocation (AcUserID, AcLocationID, IsEnableAccessAllLocation) VALUES ('ADMIN', 'HQ-01', 'Y'), ('USER01', 'HQ-02', 'N');
INSERT INTO AcUserLocationAs (AcUserID, AcLocationID, IsAllow) VALUES ('ADMIN', 'HQ-01', 'Y'), ('ADMIN', 'HQ-02', 'Y'), ('USER01', 'HQ-02', 'Y'), ('USER01', 'HQ-01', 'N');
INSERT INTO AcModuleH (AcModuleHID, AcModuleHDesc, DisplaySeq) VALUES ('SALES', 'Sales', 1);
INSERT INTO AcModuleD (AcModuleDID, AcModuleHID, AcModuleDDesc, ParentID, AcObjectID, Url, Icon, NodeOrderNo) VALUES
    ('SALES-H', 'SALES', 'Customer', '0', 'ModuleLabel', '', 'people', 1),
    ('SALES-QT', 'SALES', 'Quotation', 'SALES-H', 'AcCusQuotation', '/customer/quotation', 'description', 2),
    ('SALES-SO', 'SALES', 'Sales Order', 'SALES-H', 'AcCusSalesOrder', '/customer/sales-order', 'shopping_cart', 3);

INSERT INTO AcTerm (AcTermID, AcTermDesc, TermDays) VALUES ('C.O.D.', 'Cash on delivery', 0), ('30 DAYS', '30 days', 30);
INSERT INTO AcArea (AcAreaID, AcAreaDesc) VALUES ('NA', 'Not applicable'), ('KL', 'Kuala Lumpur');
INSERT INTO AcSalesmanGroup (AcSalesmanGroupID, AcSalesmanGroupDesc) VALUES ('SG1', 'Retail team');
INSERT INTO AcSalesman (AcSalesmanID, AcSalesmanName, AcSalesmanGroupID) VALUES ('S001', 'Lim Wei', 'SG1'), ('S002', 'Siti Noor', 'SG1');
INSERT INTO AcCusGroup (AcCusGroupID, AcCusGroupDesc) VALUES ('RETAIL', 'Retail'), ('TRADE', 'Trade');
INSERT INTO AcCusUDGroup (AcCusUDGroupID, AcCusUDGroupDesc) VALUES ('GENERAL', 'General');
INSERT INTO AcMemberEthnic (AcMemberEthnicID) VALUES ('NA');
INSERT INTO AcMemberIncome (AcMemberIncomeID) VALUES ('NA');
INSERT INTO AcMemberOccupation (AcMemberOccupationID) VALUES ('NA');
INSERT INTO AcTax (AcTaxID, AcTaxDesc, TaxOption, TaxPercent, TaxType, AcSystemTaxID) VALUES
    ('SR', 'Sales tax 10%', 'SUPPLY', 10, 'SLT', 'SR'), ('SV', 'Service tax 8%', 'SUPPLY', 8, 'SVT', 'SV'),
    ('TX', 'Purchase tax 10%', 'PURCHASE', 10, 'SLT', 'TX'), ('ES', 'Exempted supply', 'SUPPLY', 0, 'SLT', 'ES'), ('IES', 'Exempted purchase', 'PURCHASE', 0, 'SLT', 'IES');
INSERT INTO AcTaxEffectiveAs (AcTaxID, TaxPercent, EffectiveFrom, EffectiveTo, AcSystemTaxID) VALUES
    ('SR', 10, '2024-03-01', '2099-12-31', 'SR'), ('SV', 8, '2024-03-01', '2099-12-31', 'SV'), ('TX', 10, '2024-03-01', '2099-12-31', 'TX');
INSERT INTO AcCompanyTaxAs (AcCompanyID, AcTaxID, AccountNo) VALUES ('HQ', 'SR', '700-100'), ('HQ', 'SV', '700-100'), ('HQ', 'TX', '700-200');
INSERT INTO AcCustomer (AcCustomerID, AcCustomerName, PriceCode, AcTermID, AcCurrencyID, AcSalesmanID, AcAreaID, AcCusGroupID, AcCusUDGroupID, LocalCreditLimit, LocalBalanceAmount,
    IsAllowExceedCreditLimit, IsAllowExceedCreditTerm, AcTaxID, BillingAddress1, BillingAddress2, BillingAddress3, BillingAddress4, BillingTel1, BillingTel2, BillingFax1,
    BillingContact1, BillingContact2, BillingEmail, EInvoiceRegName, EInvoiceRegTIN, EInvoiceRegType, EInvoiceRegNumber, EInvoiceIsNotApplicable, AcEInvoiceAddressStateID,
    AcEInvoiceAddressCountryID, IsActive, CreateBy, CreateDate)
VALUES ('C0001', 'Kedai Runcit Maju', 'PRICE1', '30 DAYS', 'MYR', 'S001', 'NA', 'RETAIL', 'GENERAL', 5000, 1200, 'N', 'N', 'SR', '12 Jalan Maju', '', '41000 Klang', 'Selangor',
    '03-3300 1111', '', '', 'Encik Ali', '', 'ali@maju.example', 'Kedai Runcit Maju', 'EI00000000010', 'BRN', '201801000111', 'N', '10', 'MYS', 'Y', 'ADMIN', '2026-01-01'),
       ('C0002', 'Borong Sentosa Enterprise', 'PRICE2', 'C.O.D.', 'MYR', 'S002', 'KL', 'TRADE', 'GENERAL', 20000, 0, 'N', 'N', 'SR', '5 Jalan Sentosa', '', '50450 Kuala Lumpur', '',
    '03-2100 2222', '', '', 'Puan Mei', '', 'mei@sentosa.example', 'Borong Sentosa Enterprise', 'EI00000000010', 'BRN', '201701000222', 'N', '14', 'MYS', 'Y', 'ADMIN', '2026-01-01');
INSERT INTO AcCusShipToAddress (AcCusShipToAddressID, AcCustomerID, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToPhone1, ShipToPhone2, ShipToFax,
    ShipToContact1, ShipToContact2, ShipToAttention, ItemDisplaySeq, Stamp)
VALUES ('6f1d3c1e-0001-4a55-9d55-000000000001', 'C0001', 'Lot 3 Gudang Maju', 'Jalan Industri', '41050 Klang', 'Selangor', '03-3300 1112', '', '', 'Encik Ali', '', 'Receiving', 1, 0),
       ('6f1d3c1e-0002-4a55-9d55-000000000002', 'C0002', '5 Jalan Sentosa', '', '50450 Kuala Lumpur', '', '03-2100 2222', '', '', 'Puan Mei', '', 'Store', 1, 0);
INSERT INTO AcCusStatementM (AcCustomerID, DocumentType, DocumentNo, LocalBalanceAmount, DocumentDate, LocalAmount) VALUES ('C0001', 'Customer Invoice', 'IV-0001', 1200, '2026-11-20', 1200);
INSERT INTO AcCusStatementD (DocumentNo, AcCustomerID, AcLocationID, AcCurrencyID, AcCompanyID, DocumentDate, DocumentType, AmountBalance) VALUES ('IV-0001', 'C0001', 'HQ-01', 'MYR', 'HQ', '2026-11-20', 'Customer Invoice', 1200);
INSERT INTO AcCusStatementWhatsAppGroupM (AcCusStatementWhatsAppGroupMID, AcCusStatementWhatsAppGroupMDesc) VALUES ('WA1', 'Monthly statements');
INSERT INTO AcEmailGroupCusStatementM (AcEmailGroupCusStatementMID, AcEmailGroupCusStatementMDesc) VALUES ('EM1', 'Monthly statements');
INSERT INTO AcCompanyEmailSetting (AcCompanyEmailSettingID, AcCompanyEmailSettingDesc, AcCompanyID, CompanyEmailAddress, CompanyEmailName, OutgoingMailServerSMTP,
    OutgoingMailServerPort, MailServerTimeout, IsEnableAuthentication, LoginUserName, LoginPassword, IsRememberPassword, IsEnableSSL, IsActive)
VALUES ('EMAIL01', 'Office mail', 'HQ', 'office@demo.example', 'Demo Trading', '127.0.0.1', 2525, 30, 'N', '', '', 'N', 'N', 'Y');
INSERT INTO AcEInvoiceDocumentType (AcEInvoiceDocumentTypeID, AcEInvoiceDocumentTypeDesc) VALUES ('01', 'Invoice'), ('02', 'Credit Note'), ('NA', 'Not Applicable');
INSERT INTO AcEInvoiceDocumentFlow (AcEInvoiceDocumentFlowID, AcEInvoiceDocumentFlowDesc, DisplaySeqFlow) VALUES
    ('Open', 'Open', 1), ('Ready to Submit', 'Ready to Submit', 2), ('Submitted', 'Submitted', 3), ('Accepted', 'Accepted', 4), ('Rejected', 'Rejected', 5),
    ('Validated - Success', 'Validated - Success', 6), ('Validated - Failed', 'Validated - Failed', 7), ('Cancellation - Success', 'Cancellation - Success', 8),
    ('Open from Cancelled', 'Open from Cancelled', 9), ('Not Applicable', 'Not Applicable', 10);
-- E-invoice store: the company logs in as a taxpayer system ('TPS') with a static client; ClientSecret is encrypted like PwdLogin.
INSERT INTO AcEInvoiceStore (AcEInvoiceStoreID, AcCompanyID, EInvoiceVersion, ClientID, ClientSecret, ClientLoginOption, ClientLoginMethod, APIBaseUrl,
    LoginAsTaxPayerSystemEndpoint, LoginAsIntermediarySystemEndpoint, GetAllDocumentTypesEndpoint, GetDocumentTypeEndpoint, GetDocumentTypeVersionEndpoint,
    GetNotificationsEndpoint, ValidateTaxpayerTINEndpoint, SubmitDocumentsEndpoint, CancelDocumentEndpoint, RejectDocumentEndpoint, GetRecentDocumentsEndpoint,
    GetSubmissionEndpoint, GetDocumentEndpoint, GetDocumentDetailsEndpoint, SearchDocumentsEndpoint, InvoicingPortalUrl, EInvoiceRegTIN, EInvoiceRegType,
    EInvoiceRegNumber, EInvoiceRegTIN_IsSoleProprietor, AccessToken, AccessTokenExpiresIn)
VALUES ('ST01', 'HQ', '1.0', 'demo-client', 'YPpi3LzWSDNjvmy71Xe8miKqjHypd8t8', 'TPS', 'Static', 'https://einvoice.example',
    '/connect/token', '/connect/token', '/api/v1.0/documenttypes', '/api/v1.0/documenttypes/{id}', '/api/v1.0/documenttypes/{id}/versions/{vid}',
    '/api/v1.0/notifications/taxpayer', '/api/v1.0/taxpayer/validate/{tin}', '/api/v1.0/documentsubmissions', '/api/v1.0/documents/state/{uuid}/state',
    '/api/v1.0/documents/state/{uuid}/state', '/api/v1.0/documents/recent', '/api/v1.0/documentsubmissions/{submissionUid}', '/api/v1.0/documents/{uuid}/raw',
    '/api/v1.0/documents/{uuid}/details', '/api/v1.0/documents/search', 'https://portal.einvoice.example', 'C20000000001', 'BRN', '201901000001', 'N', '', 0);
INSERT INTO AcEInvoiceProjectM (AcEInvoiceProjectMID, AcEInvoiceStoreID, AcCompanyID, EffectiveDate) VALUES ('P001', 'ST01', 'HQ', '2025-01-01');

-- Stock
INSERT INTO AcStockDepartment (AcStockDepartmentID, AcStockDepartmentDesc, AcStockDepartmentIDParentID, NodeOrderNo, NodeLevel, IsActive) VALUES
    ('D1', 'Grocery', '', 1, 1, 'Y'), ('D1-01', 'Beverages', 'D1', 2, 2, 'Y'), ('D1-02', 'Snacks', 'D1', 3, 2, 'Y'),
    ('NA', 'No apply', '', 9, 1, 'Y'), ('NA_LEVEL2', 'No apply - Level 2', 'NA', 10, 2, 'Y');
INSERT INTO AcApprovalUserGroup (AcApprovalUserGroupID, AcApprovalUserGroupDesc, AcStockDepartmentID) VALUES ('APG1', 'Grocery buyers', 'D1');
INSERT INTO AcUserStockDepartmentAs (AcUserID, AcStockDepartmentID, IsAllow) VALUES ('ADMIN', 'D1-01', 'Y'), ('ADMIN', 'D1-02', 'Y'), ('USER01', 'D1-01', 'Y'), ('USER01', 'D1-02', 'N');
INSERT INTO AcStockCategory (AcStockCategoryID, AcStockCategoryDesc, CreateBy, CreateDate, Stamp) VALUES ('CAT1', 'Drinks', 'ADMIN', '2026-01-01', 0), ('CAT2', 'Biscuits', 'ADMIN', '2026-01-01', 0);
INSERT INTO AcStockUOM (AcStockUOMID, AcStockUOMDesc) VALUES ('UNIT', 'Unit'), ('CTN', 'Carton of 12'), ('PACK', 'Pack of 6');
INSERT INTO AcStockBrand (AcStockBrandID, AcStockBrandDesc) VALUES ('BR1', 'Segar'), ('BR2', 'Rangup');
INSERT INTO AcStockGroup (AcStockGroupID, AcStockGroupDesc) VALUES ('G1', 'Own import');
INSERT INTO AcStockColor (AcStockColorID, AcStockColorDesc) VALUES ('NA', 'None');
INSERT INTO AcStockSize (AcStockSizeID, AcStockSizeDesc) VALUES ('NA', 'None');
INSERT INTO AcStockUDGroup1 (AcStockUDGroup1ID, AcStockUDGroup1Desc) VALUES ('FAST', 'Fast moving'), ('SLOW', 'Slow moving');
INSERT INTO AcStockUDGroup2 (AcStockUDGroup2ID, AcStockUDGroup2Desc) VALUES ('LOCAL', 'Local'), ('IMPORT', 'Imported');
INSERT INTO AcStockUDGroup3 (AcStockUDGroup3ID, AcStockUDGroup3Desc) VALUES ('PROMO', 'On promotion');
INSERT INTO AcStockAdjustmentType (AcStockAdjustmentTypeID, AcStockAdjustmentTypeDesc, PlusMinus, AdjustmentFactor) VALUES ('DMG', 'Damaged', '-', -1), ('FOUND', 'Found in store', '+', 1);
INSERT INTO AcSupGroup (AcSupGroupID, AcSupGroupDesc) VALUES ('LOCAL', 'Local suppliers');
INSERT INTO AcSupUDGroup (AcSupUDGroupID, AcSupUDGroupDesc) VALUES ('GENERAL', 'General');
INSERT INTO AcSupplier (AcSupplierID, AcSupplierName, AcTermID, AcCurrencyID, AcSupGroupID, AcSupUDGroupID, IsActive) VALUES
    ('V001', 'Minuman Segar Sdn Bhd', '30 DAYS', 'MYR', 'LOCAL', 'GENERAL', 'Y'), ('V002', 'Biskut Rangup Trading', 'C.O.D.', 'MYR', 'LOCAL', 'GENERAL', 'Y');
INSERT INTO AcSupPORequestor (AcSupPORequestorID, AcSupPORequestorDesc, AcSupPORequestorGroupID) VALUES ('R001', 'Store manager HQ-01', 'STORE'), ('R002', 'Branch manager HQ-02', 'STORE');
INSERT INTO AcStockCompany (AcStockCompanyID, AcCompanyID, AcStockID, AcStockUOMID, StockUOMRate, StockBarcode, StockDescription1, StockDescription2, StockISBN, StockArticleNo,
    StockCost, StockReferenceCost, StockPrice1, StockPrice2, StockPrice3, StockPrice4, StockPrice5, StockPOSPrice, StockIsGSTInclusive, StockIsActive, StockIsConsignIn,
    StockIsWeightItem, StockIsBOMItem, QuantityMinimumLevel, AcStockDepartmentID, AcStockCategoryID, AcStockBrandID, AcStockGroupID, AcStockColorID, AcStockSizeID,
    AcStockUDGroup1ID, AcStockUDGroup2ID, AcStockUDGroup3ID, AccountNoSales, AccountNoSalesReturn, AcEInvoiceItemTaxTypeID, AcEInvoiceItemClassificationID, CreateDate, EditDate)
VALUES
    ('SC-1', 'HQ', 'ITEM001', 'UNIT', 1, '9550000000011', 'Mineral water 1.5L', 'Air mineral', '', 'A-001', 0.80, 0.85, 1.50, 1.40, 1.30, 1.20, 1.10, 1.50, 'N', 'Y', 'N', 'N', 'N', 24,
        'D1-01', 'CAT1', 'BR1', 'G1', 'NA', 'NA', 'FAST', 'LOCAL', NULL, '500-000', '510-000', '06', '022', '2026-01-01', '2026-01-01'),
    ('SC-2', 'HQ', 'ITEM001', 'CTN', 12, '9550000000028', 'Mineral water 1.5L x12', 'Air mineral karton', '', 'A-001', 9.60, 10.00, 16.80, 15.60, 14.40, 13.20, 12.00, 16.80, 'N', 'Y', 'N', 'N', 'N', 2,
        'D1-01', 'CAT1', 'BR1', 'G1', 'NA', 'NA', 'FAST', 'LOCAL', NULL, '500-000', '510-000', '06', '022', '2026-01-01', '2026-01-01'),
    ('SC-3', 'HQ', 'ITEM002', 'UNIT', 1, '9550000000035', 'Orange juice 1L', 'Jus oren', '', 'A-002', 3.20, 3.30, 5.90, 5.50, 5.20, 5.00, 4.80, 5.90, 'N', 'Y', 'N', 'N', 'N', 12,
        'D1-01', 'CAT1', 'BR1', 'G1', 'NA', 'NA', 'FAST', 'IMPORT', 'PROMO', '500-000', '510-000', '06', '022', '2026-01-01', '2026-01-01'),
    ('SC-4', 'HQ', 'ITEM003', 'UNIT', 1, '9550000000059', 'Cream crackers 400g', 'Biskut krim', '9789670000001', 'B-003', 2.10, 2.20, 3.90, 3.70, 3.50, 3.30, 3.10, 3.90, 'N', 'Y', 'N', 'N', 'N', 10,
        'D1-02', 'CAT2', 'BR2', 'G1', 'NA', 'NA', 'SLOW', 'LOCAL', NULL, '500-000', '510-000', '06', '022', '2026-01-01', '2026-01-01'),
    ('SC-5', 'HQ', 'ITEM003', 'PACK', 6, '9550000000066', 'Cream crackers 400g x6', 'Biskut krim pek', '', 'B-003', 12.60, 13.00, 22.50, 21.00, 20.00, 19.00, 18.00, 22.50, 'N', 'Y', 'N', 'N', 'N', 1,
        'D1-02', 'CAT2', 'BR2', 'G1', 'NA', 'NA', 'SLOW', 'LOCAL', NULL, '500-000', '510-000', '01', '003', '2026-01-01', '2026-01-01');
INSERT INTO AcStockBarcode (AcStockID, AcStockUOMID, StockBarcode, IsMasterBarcode) VALUES
    ('ITEM001', 'UNIT', '9550000000011', 'Y'), ('ITEM001', 'CTN', '9550000000028', 'Y'), ('ITEM002', 'UNIT', '9550000000035', 'Y'),
    ('ITEM002', 'UNIT', '9550000000042', 'N'), ('ITEM003', 'UNIT', '9550000000059', 'Y'), ('ITEM003', 'PACK', '9550000000066', 'Y');
INSERT INTO AcStockBalanceLocation (AcStockID, AcStockUOMID, AcLocationID, BalanceQuantity) VALUES
    ('ITEM001', 'UNIT', 'HQ-01', 120), ('ITEM001', 'UNIT', 'HQ-02', 36), ('ITEM001', 'CTN', 'HQ-01', 10), ('ITEM002', 'UNIT', 'HQ-01', 48), ('ITEM002', 'UNIT', 'HQ-02', 12),
    ('ITEM003', 'UNIT', 'HQ-01', 30), ('ITEM003', 'PACK', 'HQ-02', 5);
INSERT INTO AcStockBalanceCompany (AcStockID, AcStockUOMID, AcCompanyID, BalanceQuantity)
    SELECT AcStockID, AcStockUOMID, 'HQ', SUM(BalanceQuantity) FROM AcStockBalanceLocation GROUP BY AcStockID, AcStockUOMID;
INSERT INTO AcStockPromotion (AcStockID, AcStockUOMID, AcLocationID, StockPOSPromoPrice, StockPOSPromoMemberPrice, StockDiscountAmount, StockDiscountAmountForMember, PromoStartDate, PromoEndDate)
VALUES ('ITEM002', 'UNIT', 'HQ-01', 5.50, 5.20, 0.40, 0.70, '2026-12-01', '2026-12-31 23:59:59');
INSERT INTO AcStockSupplierAs (AcStockID, AcStockUOMID, AcSupplierID, SupplierPrice) VALUES
    ('ITEM001', 'UNIT', 'V001', 0.80), ('ITEM001', 'CTN', 'V001', 9.60), ('ITEM002', 'UNIT', 'V001', 3.20), ('ITEM003', 'UNIT', 'V002', 2.10), ('ITEM003', 'PACK', 'V002', 12.60);

-- Running numbers (web front end): one series per document and company
-- IsLocationControl: the document is kept to the user's locations when the company enables location control
INSERT INTO AcDocumentD (AcDocumentDID, AcDocumentDDesc, IsLocationControl) VALUES ('AcCusQuotation', 'Customer Quotation', 'Y'), ('AcCusSalesOrder', 'Customer Sales Order', 'Y'),
    ('AcCusInvoice', 'Customer Invoice', 'Y'), ('AcCusCreditNote', 'Customer Credit Note', 'Y');
INSERT INTO AcDocumentAs (AcDocumentAsID, AcDocumentDID, AcCompanyID, AcDocumentAsDesc, Prefix, LastNumber, Digit, YearMonthFormat, EnableRunningNumberByYearMonth, IsDefault) VALUES
    ('QT-HQ', 'AcCusQuotation', 'HQ', 'Quotation HQ', 'QT', 2, 6, '', 'N', 'Y'), ('SO-HQ', 'AcCusSalesOrder', 'HQ', 'Sales order HQ', 'SO', 2, 6, '', 'N', 'Y'),
    ('IV-HQ', 'AcCusInvoice', 'HQ', 'Invoice HQ', 'IV', 1, 6, '', 'N', 'Y'), ('CN-HQ', 'AcCusCreditNote', 'HQ', 'Credit note HQ', 'CN', 0, 6, 'yyMM', 'Y', 'Y');
INSERT INTO AcDocumentYearMonth (AcDocumentAsID, YearMonthID, LastNumber) VALUES ('CN-HQ', 202612, 0);
GO
