-- Stands in for the tenant's ERP database (GalsaRo): open documents the terminal matches against, two of each kind
-- (purchase requisition, quotation request, purchase order, goods receive note and record, customer quotation, sales
-- order, stock transit), plus one delivery order. Loaded by stubs/GalsaRo (GalsaRoLoader).
USE GalsaRoDemo;
GO
INSERT INTO AcSupPurchaseOrderReqM (AcSupPurchaseOrderReqMID, AcCompanyID, DocumentDate, DeliveryDate, RefDocumentNo, AcLocationID, AcStockDepartmentID, AcSupPORequestorID, Remark, CreateBy, CreateDate, Stamp) VALUES
    ('PR-0001', 'HQ', '2026-12-01', '2026-12-20', 'REQ-A', 'HQ-01', 'D1-01', 'R001', 'Weekly drinks', 'ADMIN', '2026-12-01', 0),
    ('PR-0002', 'HQ', '2026-12-02', '2026-12-22', 'REQ-B', 'HQ-02', 'D1-02', 'R002', 'Biscuits for branch', 'ADMIN', '2026-12-02', 0);
INSERT INTO AcSupPurchaseOrderReqD (AcSupPurchaseOrderReqDID, AcSupPurchaseOrderReqMID, ItemNo, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, CreateBy, CreateDate) VALUES
    ('PR-0001-1', 'PR-0001', 1, 'ITEM001', 'UNIT', '9550000000011', 48, 'ADMIN', '2026-12-01'),
    ('PR-0001-2', 'PR-0001', 2, 'ITEM002', 'UNIT', '9550000000035', 24, 'ADMIN', '2026-12-01'),
    ('PR-0002-1', 'PR-0002', 1, 'ITEM003', 'UNIT', '9550000000059', 30, 'ADMIN', '2026-12-02');

INSERT INTO AcSupQuotationReqM (AcSupQuotationReqMID, AcCompanyID, DocumentDate, RefDocumentNo, AcLocationID, AcStockDepartmentID, AcSupplierID, Remark, CreateBy, CreateDate, Stamp) VALUES
    ('QR-0001', 'HQ', '2026-12-01', 'RFQ-A', 'HQ-01', 'D1-01', 'V001', 'Price for drinks', 'ADMIN', '2026-12-01', 0),
    ('QR-0002', 'HQ', '2026-12-03', 'RFQ-B', 'HQ-02', 'D1-02', 'V002', 'Price for biscuits', 'ADMIN', '2026-12-03', 0);
INSERT INTO AcSupQuotationReqD (AcSupQuotationReqDID, AcSupQuotationReqMID, ItemNo, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, CreateBy, CreateDate) VALUES
    ('QR-0001-1', 'QR-0001', 1, 'ITEM001', 'CTN', '9550000000028', 10, 'ADMIN', '2026-12-01'),
    ('QR-0001-2', 'QR-0001', 2, 'ITEM002', 'UNIT', '9550000000035', 24, 'ADMIN', '2026-12-01'),
    ('QR-0002-1', 'QR-0002', 1, 'ITEM003', 'PACK', '9550000000066', 5, 'ADMIN', '2026-12-03');

INSERT INTO AcSupPurchaseOrderM (AcSupPurchaseOrderMID, AcCompanyID, DocumentDate, DeliveryDate, RefDocumentNo, AcLocationID, AcStockDepartmentID, AcSupplierID, AcTermID, AcCurrencyID, CurrencyRate, DocumentFinalAmount, Remark, CreateBy, CreateDate, Stamp) VALUES
    ('PO-0001', 'HQ', '2026-12-04', '2026-12-15', 'PR-0001', 'HQ-01', 'D1-01', 'V001', '30 DAYS', 'MYR', 1, 115.20, 'Drinks', 'ADMIN', '2026-12-04', 0),
    ('PO-0002', 'HQ', '2026-12-05', '2026-12-16', 'PR-0002', 'HQ-02', 'D1-02', 'V002', 'C.O.D.', 'MYR', 1, 126.00, 'Biscuits', 'ADMIN', '2026-12-05', 0);
INSERT INTO AcSupPurchaseOrderD (AcSupPurchaseOrderDID, AcSupPurchaseOrderMID, ItemNo, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, ItemUnitPrice, MatchType, MatchDocumentNo, MatchItemNo, CreateBy, CreateDate) VALUES
    ('PO-0001-1', 'PO-0001', 1, 'ITEM001', 'UNIT', '9550000000011', 48, 0.80, 'AcSupPurchaseOrderReq', 'PR-0001', 1, 'ADMIN', '2026-12-04'),
    ('PO-0001-2', 'PO-0001', 2, 'ITEM002', 'UNIT', '9550000000035', 24, 3.20, NULL, NULL, NULL, 'ADMIN', '2026-12-04'),
    ('PO-0002-1', 'PO-0002', 1, 'ITEM003', 'PACK', '9550000000066', 10, 12.60, NULL, NULL, NULL, 'ADMIN', '2026-12-05');

INSERT INTO AcSupGoodsReceiveNoteM (AcSupGoodsReceiveNoteMID, AcCompanyID, DocumentDate, RefDocumentNo, AcLocationID, AcStockDepartmentID, AcSupplierID, SupplierDONumber, AcTermID, AcCurrencyID, CurrencyRate, DocumentFinalAmount, Remark, CreateBy, CreateDate) VALUES
    ('GRN-0001', 'HQ', '2026-12-06', 'PO-0001', 'HQ-01', 'D1-01', 'V001', 'DO-V1-881', '30 DAYS', 'MYR', 1, 19.20, 'Part delivery', 'ADMIN', '2026-12-06'),
    ('GRN-0002', 'HQ', '2026-12-07', 'PO-0002', 'HQ-02', 'D1-02', 'V002', 'DO-V2-112', 'C.O.D.', 'MYR', 1, 63.00, 'Part delivery', 'ADMIN', '2026-12-07');
INSERT INTO AcSupGoodsReceiveNoteD (AcSupGoodsReceiveNoteDID, AcSupGoodsReceiveNoteMID, ItemNo, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, ItemUnitPrice, MatchType, MatchDocumentNo, MatchItemNo) VALUES
    ('GRN-0001-1', 'GRN-0001', 1, 'ITEM001', 'UNIT', '9550000000011', 24, 0.80, 'AcSupPurchaseOrder', 'PO-0001', 1),
    ('GRN-0002-1', 'GRN-0002', 1, 'ITEM003', 'PACK', '9550000000066', 5, 12.60, 'AcSupPurchaseOrder', 'PO-0002', 1);

INSERT INTO AcSupGoodsReceiveRecordM (AcSupGoodsReceiveRecordMID, AcCompanyID, DocumentDate, RefDocumentNo, AcLocationID, AcStockDepartmentID, AcSupplierID, AcTermID, AcCurrencyID, CurrencyRate, DocumentFinalAmount, SupplierDONumber, AcSupPurchaseOrderMID, SupplierInvoiceNumber, SupplierInvoiceDate, Remark, CreateBy, CreateDate, Stamp) VALUES
    ('GRR-0001', 'HQ', '2026-12-08', 'PO-0001', 'HQ-01', 'D1-01', 'V001', '30 DAYS', 'MYR', 1, 76.80, 'DO-V1-882', 'PO-0001', 'INV-V1-501', '2026-12-08', 'Invoice received', 'ADMIN', '2026-12-08', 0),
    ('GRR-0002', 'HQ', '2026-12-09', 'PO-0002', 'HQ-02', 'D1-02', 'V002', 'C.O.D.', 'MYR', 1, 63.00, 'DO-V2-113', 'PO-0002', 'INV-V2-77', '2026-12-09', 'Invoice received', 'ADMIN', '2026-12-09', 0);
INSERT INTO AcSupGoodsReceiveRecordD (AcSupGoodsReceiveRecordDID, AcSupGoodsReceiveRecordMID, ItemNo, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, ItemUnitPrice, ItemTotalPriceWithGST, AcSupPurchaseOrderMID, MatchType, MatchDocumentNo, MatchItemNo, CreateBy, CreateDate) VALUES
    ('GRR-0001-1', 'GRR-0001', 1, 'ITEM002', 'UNIT', '9550000000035', 24, 3.20, 76.80, 'PO-0001', 'AcSupPurchaseOrder', 'PO-0001', 2, 'ADMIN', '2026-12-08'),
    ('GRR-0002-1', 'GRR-0002', 1, 'ITEM003', 'PACK', '9550000000066', 5, 12.60, 63.00, 'PO-0002', 'AcSupPurchaseOrder', 'PO-0002', 1, 'ADMIN', '2026-12-09');

INSERT INTO AcCusQuotationM (AcCusQuotationMID, AcCompanyID, AcCustomerID, DocumentDate, DeliveryDate, RefDocumentNo, AcLocationID, AcSalesmanID, AcTermID, AcCurrencyID, CurrencyRate, DocumentFinalAmount, DocumentLocalFinalAmount, IsCancel, IsOutstanding, CreateBy, CreateDate, Stamp) VALUES
    ('QT-0001', 'HQ', 'C0001', '2026-12-01', '2026-12-10', 'ENQ-11', 'HQ-01', 'S001', '30 DAYS', 'MYR', 1, 95.00, 95.00, 'N', 'Y', 'ADMIN', '2026-12-01', 0),
    ('QT-0002', 'HQ', 'C0002', '2026-12-02', '2026-12-12', 'ENQ-12', 'HQ-02', 'S002', 'C.O.D.', 'MYR', 1, 112.50, 112.50, 'N', 'Y', 'ADMIN', '2026-12-02', 0);
INSERT INTO AcCusQuotationD (AcCusQuotationDID, AcCusQuotationMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, AcStockUOMID, StockBarcode, StockDescription1, ItemQuantity, ItemUnitPrice, ItemTotalPrice, CreateBy, CreateDate, Stamp) VALUES
    ('QT-0001-1', 'QT-0001', 1, 1, 'HQ', 'ITEM001', 'CTN', '9550000000028', 'Mineral water 1.5L x12', 5, 16.80, 84.00, 'ADMIN', '2026-12-01', 0),
    ('QT-0001-2', 'QT-0001', 2, 2, 'HQ', 'ITEM002', 'UNIT', '9550000000035', 'Orange juice 1L', 2, 5.50, 11.00, 'ADMIN', '2026-12-01', 0),
    ('QT-0002-1', 'QT-0002', 1, 1, 'HQ', 'ITEM003', 'PACK', '9550000000066', 'Cream crackers 400g x6', 5, 22.50, 112.50, 'ADMIN', '2026-12-02', 0);

INSERT INTO AcCusSalesOrderM (AcCusSalesOrderMID, AcCompanyID, AcCustomerID, DocumentDate, DeliveryDate, RefDocumentNo, AcLocationID, AcSalesmanID, AcTermID, AcCurrencyID, CurrencyRate, DocumentFinalAmount, DocumentLocalFinalAmount, IsCancel, IsOutstanding, CreateBy, CreateDate, Stamp) VALUES
    ('SO-0001', 'HQ', 'C0001', '2026-12-03', '2026-12-14', 'QT-0001', 'HQ-01', 'S001', '30 DAYS', 'MYR', 1, 50.40, 50.40, 'N', 'Y', 'ADMIN', '2026-12-03', 0),
    ('SO-0002', 'HQ', 'C0002', '2026-12-04', '2026-12-15', 'PO-C2-9', 'HQ-02', 'S002', 'C.O.D.', 'MYR', 1, 78.00, 78.00, 'N', 'Y', 'ADMIN', '2026-12-04', 0);
INSERT INTO AcCusSalesOrderD (AcCusSalesOrderDID, AcCusSalesOrderMID, ItemNo, ItemDisplaySeq, AcCompanyID, AcStockID, AcStockUOMID, StockBarcode, StockDescription1, ItemQuantity, ItemUnitPrice, ItemTotalPrice, MatchIsActive, MatchType, MatchDocumentNo, MatchItemNo, CreateBy, CreateDate, Stamp) VALUES
    ('SO-0001-1', 'SO-0001', 1, 1, 'HQ', 'ITEM001', 'CTN', '9550000000028', 'Mineral water 1.5L x12', 3, 16.80, 50.40, 'Y', 'AcCusQuotation', 'QT-0001', 1, 'ADMIN', '2026-12-03', 0),
    ('SO-0002-1', 'SO-0002', 1, 1, 'HQ', 'ITEM003', 'UNIT', '9550000000059', 'Cream crackers 400g', 20, 3.90, 78.00, 'N', NULL, NULL, NULL, 'ADMIN', '2026-12-04', 0);

INSERT INTO AcCusDeliveryOrderM (AcCusDeliveryOrderMID, AcCompanyID, AcCustomerID, DocumentDate, DeliveryDate, RefDocumentNo, AcLocationID, AcSalesmanID, AcTermID, AcCurrencyID, CurrencyRate, DocumentFinalAmount, Remark, CreateBy, CreateDate) VALUES
    ('DO-0001', 'HQ', 'C0001', '2026-12-05', '2026-12-05', 'SO-0001', 'HQ-01', 'S001', '30 DAYS', 'MYR', 1, 16.80, 'First carton', 'ADMIN', '2026-12-05');
INSERT INTO AcCusDeliveryOrderD (AcCusDeliveryOrderDID, AcCusDeliveryOrderMID, ItemNo, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, ItemUnitPrice, MatchType, MatchDocumentNo, MatchItemNo, CreateBy, CreateDate) VALUES
    ('DO-0001-1', 'DO-0001', 1, 'ITEM001', 'CTN', '9550000000028', 1, 16.80, 'AcCusSalesOrder', 'SO-0001', 1, 'ADMIN', '2026-12-05');

INSERT INTO AcStockTransitM (AcStockTransitMID, AcCompanyID, DocumentDate, RefDocumentNo, AcLocationFromID, AcLocationToID, AcLocationIDTransit, Remark, CreateBy, CreateDate, Stamp) VALUES
    ('TS-0001', 'HQ', '2026-12-06', 'TRF-A', 'HQ-01', 'HQ-02', 'HQ-02', 'Restock branch', 'ADMIN', '2026-12-06', 0),
    ('TS-0002', 'HQ', '2026-12-07', 'TRF-B', 'HQ-02', 'HQ-01', 'HQ-02', 'Return to main', 'ADMIN', '2026-12-07', 0);
INSERT INTO AcStockTransitD (AcStockTransitDID, AcStockTransitMID, ItemNo, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, CreateBy, CreateDate) VALUES
    ('TS-0001-1', 'TS-0001', 1, 'ITEM001', 'UNIT', '9550000000011', 24, 'ADMIN', '2026-12-06'),
    ('TS-0001-2', 'TS-0001', 2, 'ITEM002', 'UNIT', '9550000000035', 6, 'ADMIN', '2026-12-06'),
    ('TS-0002-1', 'TS-0002', 1, 'ITEM003', 'PACK', '9550000000066', 2, 'ADMIN', '2026-12-07');
INSERT INTO AcStockTransferM (AcStockTransferMID, AcCompanyID, DocumentDate, RefDocumentNo, AcLocationFromID, AcLocationToID, Remark, CreateBy, CreateDate, Stamp) VALUES
    ('TF-0001', 'HQ', '2026-12-08', 'TS-0001', 'HQ-02', 'HQ-02', 'Received part of TS-0001', 'ADMIN', '2026-12-08', 0);
INSERT INTO AcStockTransferD (AcStockTransferDID, AcStockTransferMID, ItemNo, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, MatchType, MatchDocumentNo, MatchItemNo, CreateBy, CreateDate) VALUES
    ('TF-0001-1', 'TF-0001', 1, 'ITEM001', 'UNIT', '9550000000011', 12, 'AcStockTransit', 'TS-0001', 1, 'ADMIN', '2026-12-08');
GO
