-- Part of the ERP (GalsaRo) stand-in, from the e-invoice/SEP work (issue 21): points the e-invoice store at the HTTPS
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
