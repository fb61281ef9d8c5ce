-- Part of the ERP (GalsaRo) stand-in for e-invoice and SEP: points the e-invoice store at the HTTPS
-- stand-in's e-invoice platform (stubs/Https/EInvoicePlatform.cs, https://api.einvoice.example; the seed's
-- https://einvoice.example was a placeholder) and makes the company log in as an intermediary system ('IS', static
-- client) whose stored soft certificate has expired, so GetSmartEInvoiceRestApiClientInfo downloads a new one from the
-- certificate portal stand-in (stubs/Https/CertPortal.cs) and GetLoginInfo logs in on behalf of the company's TIN.
USE GalsaRoDemo;
GO
UPDATE AcEInvoiceStore
SET APIBaseUrl = 'https://api.einvoice.example', ClientLoginOption = 'IS', ClientLoginMethod = 'Static',
    IntermediarySoftCertEffectiveDate = '2024-01-01', IntermediarySoftCertExpirationDate = '2025-01-01'
WHERE AcEInvoiceStoreID = 'ST01';
GO
-- The e-invoice transaction's flags are 'Y'/'N' text in the ERP (the readers compare with "Y", the batch update writes 'Y'/'N'),
-- not bit as 01_tables.sql has them.
ALTER TABLE AcEInvoiceTransactionM DROP COLUMN IsConsolidatedEInvoice;
ALTER TABLE AcEInvoiceTransactionM ADD IsConsolidatedEInvoice nvarchar(1) NULL;
ALTER TABLE AcEInvoiceTransactionM DROP COLUMN EInvoiceIsShippingRecipientApplicable;
ALTER TABLE AcEInvoiceTransactionM ADD EInvoiceIsShippingRecipientApplicable nvarchar(1) NULL;
ALTER TABLE AcEInvoiceTransactionM DROP COLUMN EInvoiceIsBillingSameAsShipping;
ALTER TABLE AcEInvoiceTransactionM ADD EInvoiceIsBillingSameAsShipping nvarchar(1) NULL;
ALTER TABLE AcEInvoiceTransactionM DROP COLUMN EInvoiceShippingRecipientIsMalaysian;
ALTER TABLE AcEInvoiceTransactionM ADD EInvoiceShippingRecipientIsMalaysian nvarchar(1) NULL;
ALTER TABLE AcEInvoiceTransactionM DROP COLUMN EInvoiceOtherChargesIsEnabled;
ALTER TABLE AcEInvoiceTransactionM ADD EInvoiceOtherChargesIsEnabled nvarchar(1) NULL;
ALTER TABLE AcEInvoiceTransactionM DROP COLUMN EInvoiceBuyerIsMalaysian;
ALTER TABLE AcEInvoiceTransactionM ADD EInvoiceBuyerIsMalaysian nvarchar(1) NULL;
ALTER TABLE AcEInvoiceTransactionM DROP COLUMN EInvoiceSupplierIsMalaysian;
ALTER TABLE AcEInvoiceTransactionM ADD EInvoiceSupplierIsMalaysian nvarchar(1) NULL;
GO
-- One posted customer invoice (IV-0101, 2 lines) and one credit note against it (CN-0101, 1 line), for customer
-- C0001 at HQ-01, posted to the e-invoice tables by pfPostCusInvoiceEInvoice / pfPostCusCreditNoteEInvoice and
-- filled in with the supplier (the company) and buyer e-invoice particulars; both 'Ready to Submit'.
INSERT INTO AcCusInvoiceM (AcCusInvoiceMID, AcCompanyID, AcLocationID, AcCustomerID, DocumentDate, AcCurrencyID, DocumentNetAmount,
    DocumentFinalAmount, DocumentLocalNetAmount, DocumentLocalFinalAmount, IsCancel, AcEInvoiceDocumentTypeID, AcEInvoiceDocumentFlowID, CreateDate)
VALUES ('IV-0101', 'HQ', 'HQ-01', 'C0001', '2026-12-01', 'MYR', 150, 150, 150, 150, 'N', '01', 'Ready to Submit', '2026-12-01');
INSERT INTO AcCusInvoiceD (AcCusInvoiceDID, AcCusInvoiceMID, ItemNo, AcCompanyID, AcStockID, AcStockUOMID, ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemTotalPrice, ItemLocalTotalPrice)
VALUES ('IV-0101-1', 'IV-0101', 1, 'HQ', 'ITEM001', 'UNIT', 10, 5, 50, 50, 50), ('IV-0101-2', 'IV-0101', 2, 'HQ', 'ITEM003', 'PACK', 50, 2, 100, 100, 100);
INSERT INTO AcCusCreditNoteM (AcCusCreditNoteMID, AcCompanyID, AcLocationID, AcCustomerID, DocumentDate, AcCurrencyID, DocumentNetAmount,
    DocumentFinalAmount, DocumentLocalNetAmount, DocumentLocalFinalAmount, IsCancel, AcEInvoiceDocumentTypeID, AcEInvoiceDocumentFlowID, CreateDate)
VALUES ('CN-0101', 'HQ', 'HQ-01', 'C0001', '2026-12-02', 'MYR', 20, 20, 20, 20, 'N', '02', 'Ready to Submit', '2026-12-02');
INSERT INTO AcCusCreditNoteD (AcCusCreditNoteDID, AcCusCreditNoteMID, ItemNo, AcCompanyID, AcStockID, AcStockUOMID, ItemUnitPrice, ItemQuantity, ItemGrossTotal, ItemTotalPrice, ItemLocalTotalPrice)
VALUES ('CN-0101-1', 'CN-0101', 1, 'HQ', 'ITEM001', 'UNIT', 10, 2, 20, 20, 20);
GO
EXEC pfPostCusInvoiceEInvoice 'IV-0101';
EXEC pfPostCusCreditNoteEInvoice 'CN-0101';
GO
UPDATE AcEInvoiceTransactionM
SET DocumentSource = 'GalsaRo', DocumentCardID = 'C0001', IsEnableEInvoiceMYS = 'Y', IsConsolidatedEInvoice = 'N', EInvoiceIsShippingRecipientApplicable = 'N', EInvoiceIsBillingSameAsShipping = 'Y', EInvoiceOtherChargesIsEnabled = 'N', EInvoiceVersion = '1.0', EInvoiceDocumentNumber = DocumentNumber,
    EInvoiceDate = DocumentDate, EInvoiceDateTime = DocumentDate, AcEInvoiceCurrencyID = 'MYR', EInvoiceCurrencyRate = 1,
    EInvoiceTotalExcludingTax = CASE DocumentNumber WHEN 'IV-0101' THEN 150 ELSE 20 END,
    EInvoiceTotalIncludingTax = CASE DocumentNumber WHEN 'IV-0101' THEN 150 ELSE 20 END,
    EInvoiceTotalNetAmount = CASE DocumentNumber WHEN 'IV-0101' THEN 150 ELSE 20 END,
    EInvoiceTotalPayableAmount = CASE DocumentNumber WHEN 'IV-0101' THEN 150 ELSE 20 END, EInvoiceTotalTaxAmount = 0,
    EInvoiceValidationUUID_Original = '',
    EInvoiceRegName_Supplier = 'Demo Trading Sdn Bhd', EInvoiceRegTIN_Supplier = 'C20000000001', EInvoiceSupplierRegType = 'BRN',
    EInvoiceRegNumber_Supplier = '201901000001', EInvoiceSupplierIsMalaysian = 'Y', EInvoiceRegEmail_Supplier = 'office@demo.example',
    AcEInvoiceSupplierMSICID_Supplier = '46900', EInvoiceRegBusinessActivityDescription_Supplier = 'Trading', EInvoiceAddressLine0_Supplier = '1 Jalan Demo',
    EInvoiceAddressPostalZone_Supplier = '50000', EInvoiceAddressCityName_Supplier = 'Kuala Lumpur', AcEInvoiceAddressStateID_Supplier = '14',
    AcEInvoiceAddressCountryID_Supplier = 'MYS', EInvoiceRegContactNumber_Supplier = '60312345678',
    EInvoiceRegName_Buyer = 'First Customer Sdn Bhd', EInvoiceRegTIN_Buyer = 'C10000000002', EInvoiceBuyerRegType = 'BRN',
    EInvoiceRegNumber_Buyer = '201801000002', EInvoiceBuyerIsMalaysian = 'Y', EInvoiceRegEmail_Buyer = 'buyer1@customer.example',
    EInvoiceAddressLine0_Buyer = '2 Jalan Pelanggan', EInvoiceAddressPostalZone_Buyer = '40000', EInvoiceAddressCityName_Buyer = 'Shah Alam',
    AcEInvoiceAddressStateID_Buyer = '10', AcEInvoiceAddressCountryID_Buyer = 'MYS', EInvoiceRegContactNumber_Buyer = '60322223333'
WHERE DocumentNumber IN ('IV-0101', 'CN-0101');
UPDATE AcEInvoiceTransactionD
SET YearMonthID = (SELECT m.YearMonthID FROM AcEInvoiceTransactionM m WHERE m.AcEInvoiceTransactionMID = AcEInvoiceTransactionD.AcEInvoiceTransactionMID),
    DocumentDate = (SELECT m.DocumentDate FROM AcEInvoiceTransactionM m WHERE m.AcEInvoiceTransactionMID = AcEInvoiceTransactionD.AcEInvoiceTransactionMID),
    DocumentType = (SELECT m.DocumentType FROM AcEInvoiceTransactionM m WHERE m.AcEInvoiceTransactionMID = AcEInvoiceTransactionD.AcEInvoiceTransactionMID),
    AcCompanyID = 'HQ', AcLocationID = 'HQ-01', DocumentCardID = 'C0001', AcEInvoiceItemClassificationID = '022', AcEInvoiceItemTaxTypeID = '06',
    EInvoiceItemTaxRate = 0, EInvoiceItemTaxAmount = 0, EInvoiceItemMeasurement = 'C62', AcEInvoiceItemOriginCountryID = 'MYS',
    EInvoiceItemDescription = (SELECT x.AcStockID FROM (SELECT AcCusInvoiceDID AS ID, AcStockID FROM AcCusInvoiceD UNION ALL SELECT AcCusCreditNoteDID, AcStockID FROM AcCusCreditNoteD) x WHERE x.ID = AcEInvoiceTransactionD.AcEInvoiceTransactionDID),
    EInvoiceItemUnitPrice = (SELECT x.P FROM (SELECT AcCusInvoiceDID AS ID, ItemUnitPrice AS P FROM AcCusInvoiceD UNION ALL SELECT AcCusCreditNoteDID, ItemUnitPrice FROM AcCusCreditNoteD) x WHERE x.ID = AcEInvoiceTransactionD.AcEInvoiceTransactionDID),
    EInvoiceItemQuantity = (SELECT x.Q FROM (SELECT AcCusInvoiceDID AS ID, ItemQuantity AS Q FROM AcCusInvoiceD UNION ALL SELECT AcCusCreditNoteDID, ItemQuantity FROM AcCusCreditNoteD) x WHERE x.ID = AcEInvoiceTransactionD.AcEInvoiceTransactionDID),
    EInvoiceItemSubTotal = (SELECT x.T FROM (SELECT AcCusInvoiceDID AS ID, ItemTotalPrice AS T FROM AcCusInvoiceD UNION ALL SELECT AcCusCreditNoteDID, ItemTotalPrice FROM AcCusCreditNoteD) x WHERE x.ID = AcEInvoiceTransactionD.AcEInvoiceTransactionDID)
WHERE DocumentNumber IN ('IV-0101', 'CN-0101');
UPDATE AcEInvoiceTransactionD SET EInvoiceItemTotalExcludingTax = EInvoiceItemSubTotal WHERE DocumentNumber IN ('IV-0101', 'CN-0101');
GO
-- The ERP keeps 0, not NULL, in the e-invoice amounts the readers convert.
UPDATE AcEInvoiceTransactionM SET EInvoiceCurrencyRate = ISNULL(EInvoiceCurrencyRate, 0), EInvoiceDocumentTaxAmountPerTaxType = ISNULL(EInvoiceDocumentTaxAmountPerTaxType, 0), EInvoiceDocumentTotalTaxableAmountPerTaxType = ISNULL(EInvoiceDocumentTotalTaxableAmountPerTaxType, 0), EInvoiceDocumentAmountExemptedFromTax = ISNULL(EInvoiceDocumentAmountExemptedFromTax, 0), EInvoiceTotalExcludingTax = ISNULL(EInvoiceTotalExcludingTax, 0), EInvoiceTotalIncludingTax = ISNULL(EInvoiceTotalIncludingTax, 0), EInvoiceTotalNetAmount = ISNULL(EInvoiceTotalNetAmount, 0), EInvoiceTotalDiscountValue = ISNULL(EInvoiceTotalDiscountValue, 0), EInvoiceTotalFeeChargeAmount = ISNULL(EInvoiceTotalFeeChargeAmount, 0), EInvoiceTotalTaxAmount = ISNULL(EInvoiceTotalTaxAmount, 0), EInvoiceTotalPayableAmount = ISNULL(EInvoiceTotalPayableAmount, 0), EInvoiceRoundingAmount = ISNULL(EInvoiceRoundingAmount, 0), EInvoicePrePaymentAmount = ISNULL(EInvoicePrePaymentAmount, 0), EInvoiceAdditionalDiscountAmount = ISNULL(EInvoiceAdditionalDiscountAmount, 0), EInvoiceAdditionalFeeAmount = ISNULL(EInvoiceAdditionalFeeAmount, 0), EInvoiceOtherChargesAmount = ISNULL(EInvoiceOtherChargesAmount, 0), EInvoiceGetSubmissionOutputDocumentTotalSales = ISNULL(EInvoiceGetSubmissionOutputDocumentTotalSales, 0), EInvoiceGetSubmissionOutputDocumentTotalDiscount = ISNULL(EInvoiceGetSubmissionOutputDocumentTotalDiscount, 0), EInvoiceGetSubmissionOutputDocumentNetAmount = ISNULL(EInvoiceGetSubmissionOutputDocumentNetAmount, 0), EInvoiceGetSubmissionOutputDocumentTotal = ISNULL(EInvoiceGetSubmissionOutputDocumentTotal, 0)
WHERE DocumentNumber IN ('IV-0101', 'CN-0101');
UPDATE AcEInvoiceTransactionD SET EInvoiceItemUnitPrice = ISNULL(EInvoiceItemUnitPrice, 0), EInvoiceItemTaxRate = ISNULL(EInvoiceItemTaxRate, 0), EInvoiceItemTaxAmount = ISNULL(EInvoiceItemTaxAmount, 0), EInvoiceItemAmountExemptedFromTax = ISNULL(EInvoiceItemAmountExemptedFromTax, 0), EInvoiceItemSubTotal = ISNULL(EInvoiceItemSubTotal, 0), EInvoiceItemTotalExcludingTax = ISNULL(EInvoiceItemTotalExcludingTax, 0), EInvoiceItemQuantity = ISNULL(EInvoiceItemQuantity, 0), EInvoiceItemDiscountRate = ISNULL(EInvoiceItemDiscountRate, 0), EInvoiceItemDiscountAmount = ISNULL(EInvoiceItemDiscountAmount, 0), EInvoiceItemFeeChargeRate = ISNULL(EInvoiceItemFeeChargeRate, 0), EInvoiceItemFeeChargeAmount = ISNULL(EInvoiceItemFeeChargeAmount, 0)
WHERE DocumentNumber IN ('IV-0101', 'CN-0101');
GO
