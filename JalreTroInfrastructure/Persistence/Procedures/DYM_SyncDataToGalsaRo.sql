CREATE OR ALTER PROCEDURE DYM_SyncDataToGalsaRo
AS
BEGIN
    -- Posts every pending WelroNia document of every kind and connection to the ERP: runs each
    -- document kind's sync with its defaults (all connections, all pending documents), goods receive
    -- records before the notes made from them. A kind whose sync fails as a whole does not stop the
    -- others.
    SET NOCOUNT ON;

    BEGIN TRY
        EXEC WelroNia_SyncStockAdjustmentList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncStockAdjustmentList: ' + ERROR_MESSAGE();
    END CATCH

    BEGIN TRY
        EXEC WelroNia_SyncStockTakeList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncStockTakeList: ' + ERROR_MESSAGE();
    END CATCH

    BEGIN TRY
        EXEC WelroNia_SyncStockTakeCycleList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncStockTakeCycleList: ' + ERROR_MESSAGE();
    END CATCH

    BEGIN TRY
        EXEC WelroNia_SyncStockTransferList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncStockTransferList: ' + ERROR_MESSAGE();
    END CATCH

    BEGIN TRY
        EXEC WelroNia_SyncStockTransitList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncStockTransitList: ' + ERROR_MESSAGE();
    END CATCH

    BEGIN TRY
        EXEC WelroNia_SyncSupPurchaseReqList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncSupPurchaseReqList: ' + ERROR_MESSAGE();
    END CATCH

    BEGIN TRY
        EXEC WelroNia_SyncSupPurchaseOrderList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncSupPurchaseOrderList: ' + ERROR_MESSAGE();
    END CATCH

    BEGIN TRY
        EXEC WelroNia_SyncSupGoodsReceiveRecordList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncSupGoodsReceiveRecordList: ' + ERROR_MESSAGE();
    END CATCH

    BEGIN TRY
        EXEC WelroNia_SyncSupGoodsReceiveNoteList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncSupGoodsReceiveNoteList: ' + ERROR_MESSAGE();
    END CATCH

    BEGIN TRY
        EXEC WelroNia_SyncSupGoodsReturnNoteList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncSupGoodsReturnNoteList: ' + ERROR_MESSAGE();
    END CATCH

    BEGIN TRY
        EXEC WelroNia_SyncCusDeliveryOrderList;
    END TRY
    BEGIN CATCH
        PRINT N'WelroNia_SyncCusDeliveryOrderList: ' + ERROR_MESSAGE();
    END CATCH
END
