-- Stands in for the tenant's ERP database (GalsaRo): its views (Acvw_*), over the tables of 01_tables.sql.
-- Only the columns the project's SQL and procedures use (shared notes erp-schema.md). Loaded by stubs/GalsaRo (GalsaRoLoader).
USE GalsaRoDemo;
GO
CREATE VIEW Acvw_AcCusCreditNoteD AS
SELECT b.AcCusCreditNoteDID,
       b.AcCusCreditNoteMID,
       b.ItemNo,
       b.ItemDisplaySeq,
       b.AcCompanyID,
       b.AcStockID,
       b.StockDescription1,
       b.AcStockUOMID,
       b.StockBarcode,
       b.ItemUnitPrice,
       b.ItemQuantity,
       b.ItemGrossTotal,
       b.ItemDiscountType,
       b.ItemDiscountAmount,
       b.ItemTotalPrice,
       b.ItemCurrencyRate,
       b.ItemLocalGrossTotal,
       b.ItemLocalDiscountAmount,
       b.ItemLocalTotalPrice,
       b.ItemRemark1,
       b.ItemRemark2,
       b.AcTaxID,
       b.ItemIsGSTInclusive,
       b.ItemIsCapitalGoods,
       b.ItemGSTPercent,
       b.ItemUnitPriceInput,
       b.ItemUnitPriceWithGST,
       b.ItemUnitPriceWithoutGST,
       b.ItemGrossTotalWithGST,
       b.ItemGrossTotalWithoutGST,
       b.ItemDiscountAmountWithGST,
       b.ItemDiscountAmountWithoutGST,
       b.ItemTotalPriceWithGST,
       b.ItemTotalPriceWithoutGST,
       b.ItemGSTAmount,
       b.ItemLocalGSTAmount,
       b.ItemLocalGrossTotalWithGST,
       b.ItemLocalGrossTotalWithoutGST,
       b.ItemLocalDiscountAmountWithGST,
       b.ItemLocalDiscountAmountWithoutGST,
       b.ItemLocalTotalPriceWithGST,
       b.ItemLocalTotalPriceWithoutGST,
       b.AccountNoItem,
       b.AccountNoGST,
       b.AcAccountDepartmentID,
       b.AcAccountJobID,
       b.AcTariffID
FROM AcCusCreditNoteD b;
GO
CREATE VIEW Acvw_AcCusCreditNoteM AS
SELECT b.AcCusCreditNoteMID,
       b.DocumentFinalAmount,
       b.AcCustomerID,
       j1.AcCustomerName,
       b.AcLocationID,
       b.DocumentDate,
       b.AcTermID,
       j2.AcTermDesc,
       b.AcSalesmanID,
       b.DocumentItemGrossTotal,
       b.DocumentItemDiscountTotal,
       b.DocumentItemTotalPrice,
       b.DocumentDiscountAmount,
       b.DocumentNetAmount,
       b.AcCurrencyID,
       b.DocumentCentBalance,
       b.DocumentLocalCentBalance,
       b.CurrencyRate,
       b.DocumentLocalFinalAmount,
       b.RefDocumentNo,
       b.AcEInvoiceDocumentFlowID,
       b.DocumentRemark,
       b.IsCancel,
       b.DocumentYourReference,
       b.ShipToAddress1,
       b.ShipToAddress2,
       b.ShipToAddress3,
       b.ShipToAddress4,
       b.ShipToPhone1,
       b.ShipToPhone2,
       b.ShipToFax,
       b.ShipToContact1,
       b.ShipToContact2,
       b.ShipToAttention,
       b.IsEnableGST,
       b.IsEnableSLT,
       b.IsEnableSVT,
       b.IsRoundCent,
       b.CreateBy,
       b.CreateDate
FROM AcCusCreditNoteM b
LEFT JOIN AcCustomer j1 ON j1.AcCustomerID = b.AcCustomerID
LEFT JOIN AcTerm j2 ON j2.AcTermID = b.AcTermID;
GO
CREATE VIEW Acvw_AcCusInvoiceD AS
SELECT b.AcCusInvoiceDID,
       b.AcCusInvoiceMID,
       b.ItemNo,
       b.ItemDisplaySeq,
       b.AcCompanyID,
       b.AcStockID,
       b.StockDescription1,
       b.AcStockUOMID,
       b.StockBarcode,
       b.ItemUnitPrice,
       b.ItemQuantity,
       b.ItemGrossTotal,
       b.ItemDiscountType,
       b.ItemDiscountAmount,
       b.ItemTotalPrice,
       b.ItemCurrencyRate,
       b.ItemLocalGrossTotal,
       b.ItemLocalDiscountAmount,
       b.ItemLocalTotalPrice,
       b.ItemRemark1,
       b.ItemRemark2,
       b.AcTaxID,
       b.ItemIsGSTInclusive,
       b.ItemIsCapitalGoods,
       b.ItemGSTPercent,
       b.ItemUnitPriceInput,
       b.ItemUnitPriceWithGST,
       b.ItemUnitPriceWithoutGST,
       b.ItemGrossTotalWithGST,
       b.ItemGrossTotalWithoutGST,
       b.ItemDiscountAmountWithGST,
       b.ItemDiscountAmountWithoutGST,
       b.ItemTotalPriceWithGST,
       b.ItemTotalPriceWithoutGST,
       b.ItemGSTAmount,
       b.ItemLocalGSTAmount,
       b.ItemLocalGrossTotalWithGST,
       b.ItemLocalGrossTotalWithoutGST,
       b.ItemLocalDiscountAmountWithGST,
       b.ItemLocalDiscountAmountWithoutGST,
       b.ItemLocalTotalPriceWithGST,
       b.ItemLocalTotalPriceWithoutGST,
       b.AccountNoItem,
       b.AccountNoGST,
       b.AcAccountDepartmentID,
       b.AcAccountJobID,
       b.AcTariffID
FROM AcCusInvoiceD b;
GO
CREATE VIEW Acvw_AcCusInvoiceM AS
SELECT b.AcCusInvoiceMID,
       b.DocumentFinalAmount,
       b.DocumentDate,
       b.CreateDate,
       b.AcCustomerID,
       j1.AcCustomerName,
       b.AcLocationID,
       b.AcTermID,
       j2.AcTermDesc,
       b.AcSalesmanID,
       b.DocumentItemGrossTotal,
       b.DocumentItemDiscountTotal,
       b.DocumentItemTotalPrice,
       b.DocumentDiscountAmount,
       b.DocumentNetAmount,
       b.AcCurrencyID,
       b.DocumentCentBalance,
       b.DocumentLocalCentBalance,
       b.CurrencyRate,
       b.DocumentLocalFinalAmount,
       b.RefDocumentNo,
       b.AcEInvoiceDocumentFlowID,
       b.DocumentRemark,
       b.IsCancel,
       b.DocumentYourReference,
       b.ShipToAddress1,
       b.ShipToAddress2,
       b.ShipToAddress3,
       b.ShipToAddress4,
       b.ShipToPhone1,
       b.ShipToPhone2,
       b.ShipToFax,
       b.ShipToContact1,
       b.ShipToContact2,
       b.ShipToAttention,
       b.IsEnableGST,
       b.IsEnableSLT,
       b.IsEnableSVT,
       b.IsRoundCent,
       b.CreateBy
FROM AcCusInvoiceM b
LEFT JOIN AcCustomer j1 ON j1.AcCustomerID = b.AcCustomerID
LEFT JOIN AcTerm j2 ON j2.AcTermID = b.AcTermID;
GO
CREATE VIEW Acvw_AcCusQuotationD AS
SELECT b.AcCusQuotationDID,
       b.AcCusQuotationMID,
       b.ItemNo,
       b.ItemDisplaySeq,
       b.AcCompanyID,
       b.AcStockID,
       b.AcStockUOMID,
       b.StockDescription1,
       b.ItemUnitPrice,
       b.ItemQuantity,
       b.ItemGrossTotal,
       b.ItemDiscountType,
       b.ItemDiscountAmount,
       b.ItemTotalPrice,
       b.ItemCurrencyRate,
       b.ItemLocalGrossTotal,
       b.ItemLocalDiscountAmount,
       b.ItemLocalTotalPrice,
       b.ItemRemark1,
       b.ItemRemark2,
       b.AcTaxID,
       b.ItemIsGSTInclusive,
       b.ItemIsCapitalGoods,
       b.ItemGSTPercent,
       b.ItemUnitPriceInput,
       b.ItemUnitPriceWithGST,
       b.ItemUnitPriceWithoutGST,
       b.ItemGrossTotalWithGST,
       b.ItemGrossTotalWithoutGST,
       b.ItemDiscountAmountWithGST,
       b.ItemDiscountAmountWithoutGST,
       b.ItemTotalPriceWithGST,
       b.ItemTotalPriceWithoutGST,
       b.ItemGSTAmount,
       b.ItemLocalGSTAmount,
       b.ItemLocalGrossTotalWithGST,
       b.ItemLocalGrossTotalWithoutGST,
       b.ItemLocalDiscountAmountWithGST,
       b.ItemLocalDiscountAmountWithoutGST,
       b.ItemLocalTotalPriceWithGST,
       b.ItemLocalTotalPriceWithoutGST,
       b.AccountNoItem,
       b.AccountNoGST,
       b.AcAccountDepartmentID,
       b.AcAccountJobID,
       b.AcTariffID,
       b.StockBarcode,
       b.ItemRemark3
FROM AcCusQuotationD b;
GO
CREATE VIEW Acvw_AcCusQuotationM AS
SELECT b.AcCusQuotationMID,
       b.DocumentFinalAmount,
       j1.AcCustomerName,
       b.IsOutstanding,
       b.CreateDate,
       b.AcCustomerID,
       b.AcLocationID,
       b.DocumentDate,
       b.AcTermID,
       j2.AcTermDesc,
       b.AcSalesmanID,
       b.DeliveryDate,
       b.DocumentItemGrossTotal,
       b.DocumentItemDiscountTotal,
       b.DocumentItemTotalPrice,
       b.DocumentDiscountAmount,
       b.DocumentNetAmount,
       b.DocumentCentBalance,
       b.DocumentLocalCentBalance,
       b.AcCurrencyID,
       b.CurrencyRate,
       b.DocumentLocalFinalAmount,
       b.RefDocumentNo,
       b.DocumentRemark,
       b.IsCancel,
       b.DocumentYourReference,
       b.ShipToAddress1,
       b.ShipToAddress2,
       b.ShipToAddress3,
       b.ShipToAddress4,
       b.ShipToPhone1,
       b.ShipToPhone2,
       b.ShipToFax,
       b.ShipToContact1,
       b.ShipToContact2,
       b.ShipToAttention,
       b.IsEnableGST,
       b.IsEnableSLT,
       b.IsEnableSVT,
       b.IsRoundCent,
       b.CreateBy
FROM AcCusQuotationM b
LEFT JOIN AcCustomer j1 ON j1.AcCustomerID = b.AcCustomerID
LEFT JOIN AcTerm j2 ON j2.AcTermID = b.AcTermID;
GO
CREATE VIEW Acvw_AcCusSalesOrderD AS
SELECT b.AcCusSalesOrderDID,
       b.AcCusSalesOrderMID,
       b.ItemNo,
       b.ItemDisplaySeq,
       b.AcCompanyID,
       b.AcStockID,
       b.StockDescription1,
       b.AcStockUOMID,
       b.ItemUnitPrice,
       b.ItemQuantity,
       b.ItemGrossTotal,
       b.ItemDiscountType,
       b.ItemDiscountAmount,
       b.ItemTotalPrice,
       b.ItemCurrencyRate,
       b.ItemLocalGrossTotal,
       b.ItemLocalDiscountAmount,
       b.ItemLocalTotalPrice,
       b.ItemRemark1,
       b.ItemRemark2,
       b.AcTaxID,
       b.ItemIsGSTInclusive,
       b.ItemIsCapitalGoods,
       b.ItemGSTPercent,
       b.ItemUnitPriceInput,
       b.ItemUnitPriceWithGST,
       b.ItemUnitPriceWithoutGST,
       b.ItemGrossTotalWithGST,
       b.ItemGrossTotalWithoutGST,
       b.ItemDiscountAmountWithGST,
       b.ItemDiscountAmountWithoutGST,
       b.ItemTotalPriceWithGST,
       b.ItemTotalPriceWithoutGST,
       b.ItemGSTAmount,
       b.ItemLocalGSTAmount,
       b.ItemLocalGrossTotalWithGST,
       b.ItemLocalGrossTotalWithoutGST,
       b.ItemLocalDiscountAmountWithGST,
       b.ItemLocalDiscountAmountWithoutGST,
       b.ItemLocalTotalPriceWithGST,
       b.ItemLocalTotalPriceWithoutGST,
       b.AccountNoItem,
       b.AccountNoGST,
       b.AcAccountDepartmentID,
       b.AcAccountJobID,
       b.AcTariffID,
       b.StockBarcode,
       b.MatchIsActive,
       b.MatchType,
       b.MatchDocumentNo,
       b.MatchItemNo
FROM AcCusSalesOrderD b;
GO
CREATE VIEW Acvw_AcCusSalesOrderM AS
SELECT b.AcCusSalesOrderMID,
       b.DocumentFinalAmount,
       b.IsOutstanding,
       b.AcCustomerID,
       j1.AcCustomerName,
       b.AcLocationID,
       b.DocumentDate,
       b.AcTermID,
       j2.AcTermDesc,
       b.AcSalesmanID,
       b.DeliveryDate,
       b.DocumentItemGrossTotal,
       b.DocumentItemDiscountTotal,
       b.DocumentItemTotalPrice,
       b.DocumentDiscountAmount,
       b.DocumentNetAmount,
       b.DocumentCentBalance,
       b.DocumentLocalCentBalance,
       b.AcCurrencyID,
       b.CurrencyRate,
       b.DocumentLocalFinalAmount,
       b.RefDocumentNo,
       b.DocumentRemark,
       b.IsCancel,
       b.DocumentYourReference,
       b.ShipToAddress1,
       b.ShipToAddress2,
       b.ShipToAddress3,
       b.ShipToAddress4,
       b.ShipToPhone1,
       b.ShipToPhone2,
       b.ShipToFax,
       b.ShipToContact1,
       b.ShipToContact2,
       b.ShipToAttention,
       b.IsEnableGST,
       b.IsEnableSLT,
       b.IsEnableSVT,
       b.IsRoundCent,
       b.CreateBy,
       b.CreateDate
FROM AcCusSalesOrderM b
LEFT JOIN AcCustomer j1 ON j1.AcCustomerID = b.AcCustomerID
LEFT JOIN AcTerm j2 ON j2.AcTermID = b.AcTermID;
GO
CREATE VIEW Acvw_AcCustomer AS
SELECT b.AcCustomerID,
       b.AcCustomerName,
       b.BillingContact1,
       b.BillingEmail,
       b.EInvoiceRegTIN,
       b.BillingAddress1,
       b.BillingAddress2,
       b.BillingAddress3,
       b.BillingAddress4,
       b.AcSalesmanID,
       b.AcCurrencyID,
       j1.AcCurrencyDesc,
       b.AcTermID,
       j2.AcTermDesc,
       b.PriceCode,
       b.EinvoiceRegType,
       b.EInvoiceRegNumber,
       b.EInvoiceRegSSTNumber,
       b.EInvoiceRegEmail,
       b.EInvoiceRegContactNumber,
       b.EInvoiceRegTourismTaxRegNumber,
       b.EInvoiceRegBusinessActivityDescription,
       b.AcEInvoiceSupplierMSICID,
       b.EInvoiceAddressLine0,
       b.EInvoiceAddressLine1,
       b.EInvoiceAddressLine2,
       b.EInvoiceAddressPostalZone,
       b.EInvoiceAddressCityName,
       b.AcEInvoiceAddressStateID,
       b.AcEInvoiceAddressCountryID,
       b.EInvoiceIsTINValidateSuccess,
       b.EInvoiceTINValidateDateTime,
       b.EInvoiceTINValidateBy,
       b.EInvoiceTINValidateRequestBody,
       b.EInvoiceTINValidateResponseBody,
       b.EInvoiceTINValidateResponseStatus,
       b.EInvoiceTINValidateProcessLog,
       b.AcAreaID,
       b.AcCusGroupID,
       b.AcCusUDGroupID,
       b.AcMemberEthnicID,
       b.AcMemberIncomeID,
       b.AcMemberOccupationID,
       b.LocalCreditLimit,
       b.LocalBalanceAmount,
       b.IsAllowExceedCreditLimit,
       b.IsAllowExceedCreditTerm
FROM AcCustomer b
LEFT JOIN AcCurrency j1 ON j1.AcCurrencyID = b.AcCurrencyID
LEFT JOIN AcTerm j2 ON j2.AcTermID = b.AcTermID;
GO
CREATE VIEW Acvw_AcEInvoiceDocumentFlow AS
SELECT b.AcEInvoiceDocumentFlowID,
       b.AcEInvoiceDocumentFlowDesc,
       b.DisplaySeqFlow
FROM AcEInvoiceDocumentFlow b;
GO
CREATE VIEW Acvw_AcStockCompany AS
SELECT b.AcStockID,
       b.AcStockUOMID,
       b.AcCompanyID,
       b.StockBarcode,
       b.AccountNoSales,
       b.AccountNoSalesReturn,
       b.AcEInvoiceItemTaxTypeID,
       b.AcEInvoiceItemClassificationID,
       b.AcStockCompanyID,
       b.StockDescription1,
       b.StockDescription2,
       b.StockReferenceCost,
       b.StockPrice1,
       b.StockPrice2,
       b.StockPrice3,
       b.StockPrice4,
       b.StockPrice5,
       b.AcCostingMethodDesc,
       b.StockCost,
       b.StockPriceMarkupOption,
       b.StockPriceMarkupByPercent,
       b.AcStockTypeID,
       j1.AcStockBrandDesc,
       b.AcStockGroupID,
       j2.AcStockCategoryDesc,
       j3.AcStockColorDesc,
       j4.AcStockSizeDesc,
       j5.AcStockUDGroup1Desc,
       j6.AcStockUDGroup2Desc,
       j7.AcStockUDGroup3Desc,
       b.StockPrice1ProfitMarginPercent,
       b.StockPrice2ProfitMarginPercent,
       b.StockPrice3ProfitMarginPercent,
       b.StockPrice4ProfitMarginPercent,
       b.StockPrice5ProfitMarginPercent,
       b.QuantityMinimumLevel,
       b.QuantityMaximumLevel,
       b.QuantityReorderLevel,
       b.QuantityReoderDefaultValue,
       b.QuantityNormalLevel,
       (SELECT SUM(x.BalanceQuantity) FROM AcStockBalanceCompany x WHERE x.AcStockID = b.AcStockID AND x.AcStockUOMID = b.AcStockUOMID AND x.AcCompanyID = b.AcCompanyID) AS StockBalanceQuantity
FROM AcStockCompany b
LEFT JOIN AcStockBrand j1 ON j1.AcStockBrandID = b.AcStockBrandID
LEFT JOIN AcStockCategory j2 ON j2.AcStockCategoryID = b.AcStockCategoryID
LEFT JOIN AcStockColor j3 ON j3.AcStockColorID = b.AcStockColorID
LEFT JOIN AcStockSize j4 ON j4.AcStockSizeID = b.AcStockSizeID
LEFT JOIN AcStockUDGroup1 j5 ON j5.AcStockUDGroup1ID = b.AcStockUDGroup1ID
LEFT JOIN AcStockUDGroup2 j6 ON j6.AcStockUDGroup2ID = b.AcStockUDGroup2ID
LEFT JOIN AcStockUDGroup3 j7 ON j7.AcStockUDGroup3ID = b.AcStockUDGroup3ID;
GO
CREATE VIEW Acvw_AcUserDefaultLocation AS
SELECT b.AcUserID,
       b.AcLocationID
FROM AcUserDefaultLocation b;
GO
CREATE VIEW Acvw_AcUserStockDepartmentAs_UserAllowed AS
SELECT a.AcUserID, a.AcStockDepartmentID, d.AcStockDepartmentDesc, d.AcStockDepartmentIDParentID AS AcStockDepartmentIDParentIDLevel2, a.IsAllow
FROM AcUserStockDepartmentAs a JOIN AcStockDepartment d ON d.AcStockDepartmentID = a.AcStockDepartmentID;
GO
CREATE VIEW Acvw_popAcAccountChart AS
SELECT b.AccountNo,
       b.AccountDesc,
       b.AcCompanyID,
       b.IsLeafNode,
       b.AcAccountSpecialTypeID,
       b.DisplaySeq,
       b.NodeOrderNo
FROM AcAccountChart b;
GO
CREATE VIEW Acvw_popAcArea AS
SELECT b.AcAreaID,
       b.AcAreaDesc
FROM AcArea b;
GO
CREATE VIEW Acvw_popAcCompanyEmailSetting AS
SELECT b.AcCompanyEmailSettingID,
       b.CompanyEmailAddress,
       b.AcCompanyID,
       b.IsActive
FROM AcCompanyEmailSetting b;
GO
CREATE VIEW Acvw_popAcCusGroup AS
SELECT b.AcCusGroupID,
       b.AcCusGroupDesc
FROM AcCusGroup b;
GO
CREATE VIEW Acvw_popAcCusStatementWhatsAppGroupM AS
SELECT b.AcCusStatementWhatsAppGroupMID,
       b.AcCusStatementWhatsAppGroupMDesc
FROM AcCusStatementWhatsAppGroupM b;
GO
CREATE VIEW Acvw_popAcCusUDGroup AS
SELECT b.AcCusUDGroupID,
       b.AcCusUDGroupDesc
FROM AcCusUDGroup b;
GO
CREATE VIEW Acvw_popAcEmailGroupCusStatementM AS
SELECT b.AcEmailGroupCusStatementMID,
       b.AcEmailGroupCusStatementMDesc
FROM AcEmailGroupCusStatementM b;
GO
CREATE VIEW Acvw_popAcSalesman AS
SELECT b.AcSalesmanID,
       b.AcSalesmanName
FROM AcSalesman b;
GO
CREATE VIEW Acvw_popAcStockCompany AS
SELECT s.AcStockID, s.StockDescription1, s.AcStockUOMID, s.StockUOMRate, u.AcStockUOMDesc, s.StockPrice1, s.StockBarcode,
       s.StockIsGSTInclusive, s.StockIsActive, l.AcLocationID, s.AcCompanyID
FROM AcStockCompany s JOIN AcLocation l ON l.AcCompanyID = s.AcCompanyID
LEFT JOIN AcStockUOM u ON u.AcStockUOMID = s.AcStockUOMID;
GO
CREATE VIEW Acvw_popAcTax AS
SELECT b.AcTaxID,
       b.AcTaxDesc,
       b.TaxOption,
       b.TaxPercent,
       b.TaxType,
       b.AcSystemTaxID
FROM AcTax b;
GO
CREATE VIEW Acvw_StdRptCompanyProfile AS
SELECT b.AcCompanyID,
       b.AcCompanyName,
       b.RegistrationNo,
       b.TaxGstRegistrationNo,
       b.AcCurrencyID,
       b.Address1,
       b.Address2,
       b.Address3,
       b.Address4,
       b.Phone,
       b.Fax,
       b.Email,
       b.Website,
       b.ReportHeader,
       b.TaxSVTRegistrationNo,
       b.TaxSLTRegistrationNo
FROM AcCompany b;
GO
