-- Stands in for the ERP's (GalsaRo's) customer documents as the web front end writes them, its report formats with
-- their data-source procedures, and its company e-mail settings. Loaded after 00-05 by stubs/GalsaRo.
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
-- Report format for the customer invoice (object AcCusInvoice): ReportFormat holds the layout as the ERP stores it,
-- GZip of the XML-serialized SerializeStiReportFormat whose ReportFormat is the layout XML (data sources MasterData
-- and DetailData, a header bound to Company Profile). Each AcReportQuery row names a data source, the call text whose
-- @parameters GetReportData passes, and the procedure it runs.
INSERT INTO AcReportFormatCompressed (AcReportFormatID, ReportTitle, ReportDisplaySeq, IsSystem, AcObjectID, ReportFormat)
VALUES ('RPT-IV-01', 'Customer Invoice', 1, 'Y', 'AcCusInvoice', 0x1F8B08000000000002038D54DB72A240107DCF5758BE5A8903D12D49A9A9780131CA22C8F58D1958C00C68C9357CFD0EA0AC249BCDBED13D73FA9CEED3CCF8390F702775CE917F0C275DEA01743B4E888EB61FBA936E12FFBA1F759FA77763D939FB16F60B478E7DC9391DCF317B3C0756DC21F0307ACA237FD2F5E2F8F4D4EF6759F6903D3E1CCF6E9F0680EAEBDB8D8C3C27B0EEFD308AAD1039DD06657F8FEA4EEF3A9DF12DE7545C3003A865AE1DA8EF88C6293C007F2B0F32DE9F611808A9C9E1C42C806FEB52B0D9BBBE580C5E455600962A6014600F72F887A9F39FF05B9FE4563833F7C0DF072A20F53CB49A459626783657DF531EA59312A8197C5C03FE3078E5E72FA36BBC0FD8D8DC0F17B62E00485318F9B3350CCD94E0B1386764539FA528947E1A1A8545F7E8F28B7C49CE80A53189A1AF87556EFEE28A4B89F0B1BEA113BDC56024D16C8468568640C2501BF5C4E5D0839AD2FB901F6D409D275C2B43CB0B435DA712A7C690D4D88056CD5277C56FE892A7D00C85829B7CA581F2D0A384D15B895B369C7B8D2D6C4E7D97381618FB2CAD7B2EEBB7EFCFFDBA4EC961120E4BABB9C4435EF7FF2661A2E704AB5E97B7DADBF7AF3321F9BF682DFB3A19C413480F3D14BE55BC223BF34C5A2D1A6C152BF9352E713B9A8911C724A63604B77DD77EE283C54AD859ED729E95868853181E97FBB33E19B4A798BA577A3FBAF82D130F8F2AA70EECC54D1FB5870B48E714D406BD9A8F4D1C95D9A18009487F7883D7986878B7971E363432BB43965673558414AE886F846343FDE1DCEEDB3A2F9C8D37DF696879270F67061028047062070CE1500559D95DF7A4C190B9FF839BFFC0CDFF2FF712D202C9AB89BD344F3060A39D46A536F1E2EA339957646B542292995CB99A9DAA3CADFC299A7DC29778CED4F1216FD769EF5B22EBE49F51A594E4226555CE58F9BAF7DBFF62CE90732A23FB8661281537FBB933341B5FE6447C6B76907C7F7A7B7A73773219F75BCFDADDB8FFD5333BFD0DDE47D03DA8050000);
INSERT INTO AcReportQuery (AcObjectID, DataSourceName, SystemQueryReference, SystemQueryName) VALUES
    ('AcCusInvoice', 'MasterData', 'EXEC pfRptCusInvoiceM @FilterCriteria, @IsFiltered, @CustomerFilter, @CustomerIsFiltered', 'pfRptCusInvoiceM'),
    ('AcCusInvoice', 'DetailData', 'EXEC pfRptCusInvoiceD @FilterCriteria, @IsFiltered', 'pfRptCusInvoiceD');
GO
-- The report object itself: its documents by key, which GetReportData reads for a document range.
CREATE VIEW AcCusInvoice AS
SELECT AcCusInvoiceMID FROM AcCusInvoiceM;
GO
-- The invoices of the report: all, or those the filter names (a condition on the invoice's own columns, e.g.
-- [AcCusInvoiceMID] IN ('IV000002'), and on the customer, e.g. AcCustomerID IN ('C0001')).
CREATE PROCEDURE pfRptCusInvoiceM
    @FilterCriteria nvarchar(max) = '', @IsFiltered nvarchar(1) = 'N', @CustomerFilter nvarchar(max) = '', @CustomerIsFiltered nvarchar(1) = 'N'
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Sql nvarchar(max) = N'SELECT * FROM (SELECT m.AcCusInvoiceMID, m.DocumentDate, m.AcCustomerID, c.AcCustomerName, m.AcLocationID, m.AcCurrencyID,
        m.DocumentItemGrossTotal, m.DocumentItemDiscountTotal, m.DocumentFinalAmount, m.DocumentRemark
        FROM AcCusInvoiceM m LEFT JOIN AcCustomer c ON c.AcCustomerID = m.AcCustomerID) x WHERE 1 = 1';
    IF @IsFiltered = 'Y' AND @FilterCriteria <> '' SET @Sql = @Sql + N' AND ' + @FilterCriteria;
    IF @CustomerIsFiltered = 'Y' AND @CustomerFilter <> '' SET @Sql = @Sql + N' AND ' + @CustomerFilter;
    SET @Sql = @Sql + N' ORDER BY AcCusInvoiceMID';
    EXEC sp_executesql @Sql;
END
GO
-- The lines of those invoices, with the stock's description.
CREATE PROCEDURE pfRptCusInvoiceD
    @FilterCriteria nvarchar(max) = '', @IsFiltered nvarchar(1) = 'N'
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Sql nvarchar(max) = N'SELECT * FROM (SELECT d.AcCusInvoiceMID, d.ItemNo, d.AcStockID, s.StockDescription1, d.AcStockUOMID, d.ItemQuantity,
        d.ItemUnitPrice, d.ItemDiscountAmount, d.ItemTotalPrice
        FROM AcCusInvoiceD d LEFT JOIN AcStockCompany s ON s.AcCompanyID = d.AcCompanyID AND s.AcStockID = d.AcStockID AND s.AcStockUOMID = d.AcStockUOMID) x WHERE 1 = 1';
    IF @IsFiltered = 'Y' AND @FilterCriteria <> '' SET @Sql = @Sql + N' AND ' + @FilterCriteria;
    SET @Sql = @Sql + N' ORDER BY AcCusInvoiceMID, ItemNo';
    EXEC sp_executesql @Sql;
END
GO
