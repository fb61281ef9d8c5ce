CREATE OR ALTER PROCEDURE WelroNia_ReSyncSupGoodsReceiveRecord
    @ConnectionID nvarchar(50) = NULL,
    @SelectedDocumentMID nvarchar(50) = N'',
    @NoResultRow bit = 0,
    @IsSuccess bit = 0 OUTPUT,
    @Message nvarchar(4000) = NULL OUTPUT
AS
BEGIN
    -- Posts one goods receive record to the ERP again, synced or not: an ERP copy of it is replaced by what
    -- the terminal sent, under the same document number. Always one row: DocumentMID, IsSuccess,
    -- Message. A failure leaves the document and its ERP copy as they were. WelroNia_SyncSupGoodsReceiveRecordList
    -- calls it with @NoResultRow = 1 and reads the OUTPUT parameters instead.
    SET NOCOUNT ON;

    DECLARE @DocConnectionID nvarchar(50), @CompanyID nvarchar(50), @LocationID nvarchar(50), @DocType nvarchar(50),
            @PostMID nvarchar(50), @PostDate datetime, @Status int, @Db nvarchar(128), @E nvarchar(300), @sql nvarchar(max),
            @DocNoID nvarchar(50), @Found int, @TranCount int;
    DECLARE @MID nvarchar(50) = @SelectedDocumentMID;
    SET @IsSuccess = 0;
    SET @Message = NULL;

    SELECT @DocConnectionID = M.AcWelroNiaConnectionID, @CompanyID = C.AcDYMCompanyID, @LocationID = M.AcDYMLocationID,
           @DocType = N'GOOD RECEIVE RECORD', @PostMID = NULLIF(M.PostMID, N''), @PostDate = M.PostDate, @Status = M.Status,
           @Db = C.GalsaroName
    FROM AcWelroNiaSupGoodsReceiveRecordM M
    JOIN AcWelroNiaConnections C ON C.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID
    WHERE M.AcWelroNiaSupGoodsReceiveRecordMID = @MID
      AND (ISNULL(@ConnectionID, N'') = N'' OR C.AcWelroNiaConnectionID = @ConnectionID OR C.AcGalsaroConfigurationID = @ConnectionID);
    SET @E = QUOTENAME(@Db) + N'.dbo.';

    IF @Status IS NULL
    BEGIN
        SET @Message = N'Goods receive record ' + ISNULL(@MID, N'') + N' not found.';
        IF @NoResultRow = 0
            SELECT @MID AS DocumentMID, @IsSuccess AS IsSuccess, @Message AS Message;
        RETURN;
    END
    IF @Status <> 0
    BEGIN
        SET @Message = N'Goods receive record ' + @MID + N' is a draft or void and is not posted.';
        IF @NoResultRow = 0
            SELECT @MID AS DocumentMID, @IsSuccess AS IsSuccess, @Message AS Message;
        RETURN;
    END

    SET @TranCount = @@TRANCOUNT;
    BEGIN TRY
        IF @TranCount = 0
            BEGIN TRANSACTION;
        ELSE
            SAVE TRANSACTION ReSyncDocument;

        -- With IsEnforceGReceiveRToGReceiveN on, a record whose matched line carries a supplier DO number
        -- of a goods receive note already in the ERP for the same supplier is not posted: the requester
        -- deletes the record or voids the note.
        IF EXISTS (SELECT 1 FROM AcWelroNiaSysSettings WHERE AcWelroNiaConnectionID = @DocConnectionID AND IsEnforceGReceiveRToGReceiveN = 1)
        BEGIN
            SET @Found = 0;
            SET @sql = N'SELECT @Found = COUNT(*)
        FROM AcWelroNiaSupGoodsReceiveRecordD D
        JOIN AcWelroNiaSupGoodsReceiveRecordM M ON M.AcWelroNiaSupGoodsReceiveRecordMID = D.AcWelroNiaSupGoodsReceiveRecordMID
        JOIN ' + @E + N'AcSupGoodsReceiveNoteM G ON G.SupplierDONumber = D.SupplierDONumber AND G.AcSupplierID = M.AcDYMSupplierID
        WHERE M.AcWelroNiaSupGoodsReceiveRecordMID = @MID AND D.IsMatch = 1 AND ISNULL(D.SupplierDONumber, N'''') <> N''''';
            EXEC sp_executesql @sql, N'@MID nvarchar(50), @Found int OUTPUT', @MID = @MID, @Found = @Found OUTPUT;
            IF @Found > 0
                THROW 50004, N'The supplier DO number is on a goods receive note already posted to GalsaRo: delete this goods receive record or void the goods receive note.', 1;
        END

        -- A document already in the ERP is taken out first (lines, then header) and posted afresh under
        -- the same number, so the ERP copy is again what the terminal sent.
        IF @PostDate IS NOT NULL AND @PostMID IS NOT NULL
        BEGIN
            SET @sql = N'DELETE FROM ' + @E + N'AcSupGoodsReceiveRecordD WHERE AcSupGoodsReceiveRecordMID = @PostMID;
        DELETE FROM ' + @E + N'AcSupGoodsReceiveRecordM WHERE AcSupGoodsReceiveRecordMID = @PostMID;';
            EXEC sp_executesql @sql, N'@PostMID nvarchar(50)', @PostMID = @PostMID;
        END

        -- The ERP document number: the one the document already carries, else the next of the
        -- connection's series for the document type (the location's series, else the default one).
        IF @PostMID IS NULL
        BEGIN
            SET @DocNoID = NULL;
            SELECT TOP 1 @DocNoID = AcWelroNiaSysDocNoID
            FROM AcWelroNiaSysDocNo
            WHERE AcWelroNiaConnectionID = @DocConnectionID AND AcDYMCompanyID = @CompanyID AND DocType = @DocType
              AND (AcLocationID = @LocationID OR IsDefault = 1)
            ORDER BY CASE WHEN AcLocationID = @LocationID THEN 0 ELSE 1 END;
            IF @DocNoID IS NULL
            BEGIN
                SET @Message = N'No document number series ' + @DocType + N' for the connection.';
                THROW 50001, @Message, 1;
            END
            WHILE @PostMID IS NULL
            BEGIN
                UPDATE AcWelroNiaSysDocNo SET LastNumber = LastNumber + 1 WHERE AcWelroNiaSysDocNoID = @DocNoID;
                SELECT @PostMID = Prefix + RIGHT(REPLICATE(N'0', Digits) + CAST(LastNumber AS nvarchar(20)), Digits)
                                  + CASE WHEN ISNULL(Suffix, N'') = N'' THEN N'' ELSE N'-' + Suffix END
                FROM AcWelroNiaSysDocNo
                WHERE AcWelroNiaSysDocNoID = @DocNoID;
                -- A number already used, by the connection or in the ERP, is skipped.
                IF EXISTS (SELECT 1 FROM AcWelroNiaSupGoodsReceiveRecordM WHERE PostMID = @PostMID AND AcWelroNiaConnectionID = @DocConnectionID)
                    SET @PostMID = NULL;
                ELSE
                BEGIN
                    SET @Found = 0;
                    SET @sql = N'SELECT @Found = COUNT(*) FROM ' + @E + N'AcSupGoodsReceiveRecordM WHERE AcSupGoodsReceiveRecordMID = @PostMID';
                    EXEC sp_executesql @sql, N'@PostMID nvarchar(50), @Found int OUTPUT', @PostMID = @PostMID, @Found = @Found OUTPUT;
                    IF @Found > 0
                        SET @PostMID = NULL;
                END
            END
        END

        SET @Found = 0;
        SET @sql = N'SELECT @Found = COUNT(*) FROM ' + @E + N'AcSupGoodsReceiveRecordM WHERE AcSupGoodsReceiveRecordMID = @PostMID';
        EXEC sp_executesql @sql, N'@PostMID nvarchar(50), @Found int OUTPUT', @PostMID = @PostMID, @Found = @Found OUTPUT;
        IF @Found > 0
        BEGIN
            SET @Message = N'Document number ' + @PostMID + N' already exists in GalsaRo.';
            THROW 50003, @Message, 1;
        END

        SET @sql = N'INSERT INTO ' + @E + N'AcSupGoodsReceiveRecordM (AcSupGoodsReceiveRecordMID, AcCompanyID, AcSupplierID, AcLocationID, DocumentDate, AcTermID, AcCurrencyID, CurrencyRate, AcStockDepartmentID, VehicleNumber, DocumentFinalAmount, DocumentLocalFinalAmount, AcSupPurchaseOrderMID, SupplierDONumber, SupplierInvoiceNumber, SupplierInvoiceDate, RefDocumentNo, Remark, CreateBy, CreateDate)
        SELECT @PostMID,
               @CompanyID,
               M.AcDYMSupplierID,
               M.AcDYMLocationID,
               M.DocumentDate,
               M.AcDYMTermID,
               M.AcDYMCurrencyID,
               M.AcDYMCurrencyRate,
               M.AcDYMStockDepartmentID,
               M.VehicleNumber,
               M.DocumentFinalAmount,
               M.DocumentLocalFinalAmount,
               F.AcDYMPurchaseOrderMID,
               F.SupplierDONumber,
               F.SupplierInvoiceNumber,
               F.SupplierInvoiceDate,
               M.AcWelroNiaSupGoodsReceiveRecordMID,
               M.Remark,
               M.AcWelroNiaTerminalID,
               GETDATE()
        FROM AcWelroNiaSupGoodsReceiveRecordM M
        OUTER APPLY (SELECT TOP 1 X.AcDYMPurchaseOrderMID, X.SupplierDONumber, X.SupplierInvoiceNumber, X.SupplierInvoiceDate
                     FROM AcWelroNiaSupGoodsReceiveRecordD X
                     WHERE X.AcWelroNiaSupGoodsReceiveRecordMID = M.AcWelroNiaSupGoodsReceiveRecordMID
                     ORDER BY X.ItemNo) F
        WHERE M.AcWelroNiaSupGoodsReceiveRecordMID = @MID;
        INSERT INTO ' + @E + N'AcSupGoodsReceiveRecordD (AcSupGoodsReceiveRecordDID, AcSupGoodsReceiveRecordMID, ItemNo, AcCompanyID, AcLocationID, AcSupPurchaseOrderMID, SupplierDONumber, SupplierInvoiceNumber, SupplierInvoiceDate, ItemTotalPriceWithGST, ItemCurrencyRate, ItemLocalTotalPriceWithGST, MatchType, MatchDocumentNo, ItemRemark1, CreateBy, CreateDate)
        SELECT D.AcWelroNiaSupGoodsReceiveRecordDID,
               @PostMID,
               D.ItemNo,
               @CompanyID,
               D.AcDYMLocationID,
               D.AcDYMPurchaseOrderMID,
               D.SupplierDONumber,
               D.SupplierInvoiceNumber,
               D.SupplierInvoiceDate,
               D.ItemTotalPriceWithGST,
               D.ItemCurrencyRate,
               D.ItemLocalTotalPriceWithGST,
               CASE WHEN D.IsMatch = 1 THEN D.MatchType END,
               CASE WHEN D.IsMatch = 1 THEN D.MatchDocumentNo END,
               D.Remark,
               M.AcWelroNiaTerminalID,
               GETDATE()
        FROM AcWelroNiaSupGoodsReceiveRecordD D
        JOIN AcWelroNiaSupGoodsReceiveRecordM M ON M.AcWelroNiaSupGoodsReceiveRecordMID = D.AcWelroNiaSupGoodsReceiveRecordMID
        WHERE M.AcWelroNiaSupGoodsReceiveRecordMID = @MID
        ORDER BY D.ItemNo;';
        EXEC sp_executesql @sql, N'@PostMID nvarchar(50), @MID nvarchar(50), @CompanyID nvarchar(50)',
            @PostMID = @PostMID, @MID = @MID, @CompanyID = @CompanyID;

        UPDATE AcWelroNiaSupGoodsReceiveRecordM SET PostMID = @PostMID, PostDate = GETDATE() WHERE AcWelroNiaSupGoodsReceiveRecordMID = @MID;
        UPDATE AcWelroNiaSupGoodsReceiveRecordD SET PostDate = GETDATE() WHERE AcWelroNiaSupGoodsReceiveRecordMID = @MID;

        IF @TranCount = 0
            COMMIT TRANSACTION;
        SET @IsSuccess = 1;
        SET @Message = N'Goods receive record ' + @MID + N' resynced to GalsaRo as ' + @PostMID + N'.';
        IF @NoResultRow = 0
            SELECT @MID AS DocumentMID, @IsSuccess AS IsSuccess, @Message AS Message;
    END TRY
    BEGIN CATCH
        IF @TranCount = 0 AND @@TRANCOUNT > 0
            ROLLBACK TRANSACTION;
        ELSE IF @TranCount > 0 AND XACT_STATE() = 1
            ROLLBACK TRANSACTION ReSyncDocument;
        SET @IsSuccess = 0;
        SET @Message = ERROR_MESSAGE();
        IF @NoResultRow = 0
            SELECT @MID AS DocumentMID, @IsSuccess AS IsSuccess, @Message AS Message;
    END CATCH
END
