-- Stands in for the ERP's (GalsaRo's) customer documents as the web front end writes them, its report formats with
-- their data-source procedures, and its company e-mail settings (issue 20). Loaded after 00-05 by stubs/GalsaRo.
USE GalsaRoDemo;
GO
-- The web invoice and credit note write their e-invoice flags as 'Y'/'N'.
ALTER TABLE AcCusInvoiceM ALTER COLUMN EInvoiceBuyerIsMalaysian nvarchar(1) NULL;
ALTER TABLE AcCusInvoiceM ALTER COLUMN EInvoiceIsShippingRecipientApplicable nvarchar(1) NULL;
ALTER TABLE AcCusInvoiceM ALTER COLUMN EInvoiceIsBillingSameAsShipping nvarchar(1) NULL;
ALTER TABLE AcCusInvoiceM ALTER COLUMN EInvoiceShippingRecipientIsMalaysian nvarchar(1) NULL;
ALTER TABLE AcCusInvoiceM ALTER COLUMN EInvoiceOtherChargesIsEnabled nvarchar(1) NULL;
ALTER TABLE AcCusCreditNoteM ALTER COLUMN EInvoiceBuyerIsMalaysian nvarchar(1) NULL;
ALTER TABLE AcCusCreditNoteM ALTER COLUMN EInvoiceIsShippingRecipientApplicable nvarchar(1) NULL;
ALTER TABLE AcCusCreditNoteM ALTER COLUMN EInvoiceIsBillingSameAsShipping nvarchar(1) NULL;
ALTER TABLE AcCusCreditNoteM ALTER COLUMN EInvoiceShippingRecipientIsMalaysian nvarchar(1) NULL;
ALTER TABLE AcCusCreditNoteM ALTER COLUMN EInvoiceOtherChargesIsEnabled nvarchar(1) NULL;
GO
