CREATE OR ALTER PROCEDURE WelroNia_ReSyncSupGoodsReturnNote
    @ConnectionID nvarchar(50) = NULL,
    @SelectedDocumentMID nvarchar(50) = N'',
    @NoResultRow bit = 0,
    @IsSuccess bit = 0 OUTPUT,
    @Message nvarchar(4000) = NULL OUTPUT
AS
BEGIN
    -- Posts one goods return note to the ERP again, synced or not: an ERP copy of it is replaced by what
    -- the terminal sent, under the same document number. Always one row: DocumentMID, IsSuccess,
    -- Message. A failure leaves the document and its ERP copy as they were. WelroNia_SyncSupGoodsReturnNoteList
    -- posts each pending document through here with @NoResultRow = 1 and reads the OUTPUT parameters instead.
    SET NOCOUNT ON;

    DECLARE @DocConnectionID nvarchar(50), @CompanyID nvarchar(50), @LocationID nvarchar(50), @DocType nvarchar(50),
            @PostMID nvarchar(450), @PostDate datetime, @Status int, @Db nvarchar(128), @E nvarchar(300), @sql nvarchar(max),
            @DocNoID nvarchar(50), @Found int, @TranCount int;
    DECLARE @MID nvarchar(50) = @SelectedDocumentMID;
    SET @IsSuccess = 0;
    SET @Message = NULL;

    SELECT @DocConnectionID = M.AcWelroNiaConnectionID, @CompanyID = C.AcDYMCompanyID, @LocationID = M.AcDYMLocationID,
           @DocType = CASE WHEN M.IsPendingApproval = 1 THEN N'GOOD RETURN NOTE APPROVAL' ELSE N'GOOD RETURN NOTE' END, @PostMID = NULLIF(M.PostMID, N''), @PostDate = M.PostDate, @Status = M.Status,
           @Db = C.GalsaroName
    FROM AcWelroNiaSupGoodsReturnNoteM M
    JOIN AcWelroNiaConnections C ON C.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID
    WHERE M.AcWelroNiaSupGoodsReturnNoteMID = @MID
      AND (ISNULL(@ConnectionID, N'') = N'' OR C.AcWelroNiaConnectionID = @ConnectionID OR C.AcGalsaroConfigurationID = @ConnectionID);
    SET @E = QUOTENAME(@Db) + N'.dbo.';

    IF @Status IS NULL
    BEGIN
        SET @Message = N'Goods return note ' + ISNULL(@MID, N'') + N' not found.';
        IF @NoResultRow = 0
            SELECT @MID AS DocumentMID, @IsSuccess AS IsSuccess, @Message AS Message;
        RETURN;
    END
    IF @Status <> 0
    BEGIN
        SET @Message = N'Goods return note ' + @MID + N' is a draft or void and is not posted.';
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

        -- A document already in the ERP is taken out first (lines, then header) and posted afresh under
        -- the same number, so the ERP copy is again what the terminal sent.
        IF @PostDate IS NOT NULL AND @PostMID IS NOT NULL
        BEGIN
            SET @sql = N'DELETE FROM ' + @E + N'AcSupGoodsReturnNoteD WHERE AcSupGoodsReturnNoteMID = @PostMID;
        DELETE FROM ' + @E + N'AcSupGoodsReturnNoteM WHERE AcSupGoodsReturnNoteMID = @PostMID;';
            EXEC sp_executesql @sql, N'@PostMID nvarchar(450)', @PostMID = @PostMID;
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
                IF EXISTS (SELECT 1 FROM AcWelroNiaSupGoodsReturnNoteM WHERE PostMID = @PostMID AND AcWelroNiaConnectionID = @DocConnectionID)
                    SET @PostMID = NULL;
                ELSE
                BEGIN
                    SET @Found = 0;
                    SET @sql = N'SELECT @Found = COUNT(*) FROM ' + @E + N'AcSupGoodsReturnNoteM WHERE AcSupGoodsReturnNoteMID = @PostMID';
                    EXEC sp_executesql @sql, N'@PostMID nvarchar(450), @Found int OUTPUT', @PostMID = @PostMID, @Found = @Found OUTPUT;
                    IF @Found > 0
                        SET @PostMID = NULL;
                END
            END
        END

        SET @Found = 0;
        SET @sql = N'SELECT @Found = COUNT(*) FROM ' + @E + N'AcSupGoodsReturnNoteM WHERE AcSupGoodsReturnNoteMID = @PostMID';
        EXEC sp_executesql @sql, N'@PostMID nvarchar(450), @Found int OUTPUT', @PostMID = @PostMID, @Found = @Found OUTPUT;
        IF @Found > 0
        BEGIN
            SET @Message = N'Document number ' + @PostMID + N' already exists in GalsaRo.';
            THROW 50003, @Message, 1;
        END

        SET @sql = N'INSERT INTO ' + @E + N'AcSupGoodsReturnNoteM (AcSupGoodsReturnNoteMID, AcCompanyID, AcSupplierID, AcLocationID, DocumentDate, AcTermID, AcCurrencyID, CurrencyRate, AcStockDepartmentID, IsConsignmentINStockOnly, RefDocumentNo, Remark, CreateBy, CreateDate)
        SELECT @PostMID,
               @CompanyID,
               M.AcDYMSupplierID,
               M.AcDYMLocationID,
               M.DocumentDate,
               M.AcDYMTermID,
               M.AcDYMCurrencyID,
               M.AcDYMCurrencyRate,
               M.AcDYMStockDepartmentID,
               ISNULL(M.IsConsignmentINStockOnly, N''N''),
               M.AcWelroNiaSupGoodsReturnNoteMID,
               M.Remark,
               M.AcWelroNiaTerminalID,
               GETDATE()
        FROM AcWelroNiaSupGoodsReturnNoteM M
        WHERE M.AcWelroNiaSupGoodsReturnNoteMID = @MID;
        INSERT INTO ' + @E + N'AcSupGoodsReturnNoteD (AcSupGoodsReturnNoteDID, AcSupGoodsReturnNoteMID, ItemNo, AcCompanyID, AcLocationID, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, MatchType, MatchDocumentNo, MatchItemNo, ItemRemark1, CreateBy, CreateDate)
        SELECT D.AcWelroNiaSupGoodsReturnNoteDID,
               @PostMID,
               D.ItemNo,
               @CompanyID,
               M.AcDYMLocationID,
               D.AcDYMStockID,
               D.AcDYMUOMID,
               D.StockBarcode,
               D.Quantity,
               CASE WHEN D.IsMatch = 1 THEN D.MatchType END,
               CASE WHEN D.IsMatch = 1 THEN D.MatchDocumentNo END,
               CASE WHEN D.IsMatch = 1 THEN D.MatchItemNo ELSE 0 END,
               D.Remark,
               M.AcWelroNiaTerminalID,
               GETDATE()
        FROM AcWelroNiaSupGoodsReturnNoteD D
        JOIN AcWelroNiaSupGoodsReturnNoteM M ON M.AcWelroNiaSupGoodsReturnNoteMID = D.AcWelroNiaSupGoodsReturnNoteMID
        WHERE M.AcWelroNiaSupGoodsReturnNoteMID = @MID
        ORDER BY D.ItemNo;';
        EXEC sp_executesql @sql, N'@PostMID nvarchar(450), @MID nvarchar(50), @CompanyID nvarchar(50)',
            @PostMID = @PostMID, @MID = @MID, @CompanyID = @CompanyID;

        UPDATE AcWelroNiaSupGoodsReturnNoteM SET PostMID = @PostMID, PostDate = GETDATE() WHERE AcWelroNiaSupGoodsReturnNoteMID = @MID;
        UPDATE AcWelroNiaSupGoodsReturnNoteD SET PostDate = GETDATE() WHERE AcWelroNiaSupGoodsReturnNoteMID = @MID;

        IF @TranCount = 0
            COMMIT TRANSACTION;
        SET @IsSuccess = 1;
        SET @Message = N'Goods return note ' + @MID + N' resynced to GalsaRo as ' + @PostMID + N'.';
    END TRY
    BEGIN CATCH
        IF @TranCount = 0 AND @@TRANCOUNT > 0
            ROLLBACK TRANSACTION;
        ELSE IF @TranCount > 0 AND XACT_STATE() = 1
            ROLLBACK TRANSACTION ReSyncDocument;
        SET @IsSuccess = 0;
        SET @Message = ERROR_MESSAGE();
    END CATCH

    IF @NoResultRow = 0
        SELECT @MID AS DocumentMID, @IsSuccess AS IsSuccess, @Message AS Message;
END
