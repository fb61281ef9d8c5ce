-- Posts one stock transfer into the ERP database of its connection, whatever its sync state: an
-- earlier ERP copy under the same number is taken back (with its stock movement) and written anew.
-- The ERP number is the document's PostMID, or the next number of its series when it has none.
-- Returns one row (DocumentMID, IsSuccess, Message); WelroNia_SyncStockTransferList calls it with
-- @NoResultRow = 1 and reads the OUTPUT parameters instead.
CREATE OR ALTER PROCEDURE WelroNia_ReSyncStockTransfer
    @ConnectionID nvarchar(50),
    @SelectedDocumentMID nvarchar(50),
    @NoResultRow bit = 0,
    @IsSuccess bit = 0 OUTPUT,
    @Message nvarchar(4000) = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Db nvarchar(128), @CompanyID nvarchar(50), @LocationID nvarchar(50), @DocumentMID nvarchar(50),
            @PostMID varchar(20), @DocType nvarchar(50), @Status int, @Erp nvarchar(200), @Sql nvarchar(max),
            @Missing nvarchar(200), @UserID nvarchar(256), @OwnTran bit = 0;
    SET @IsSuccess = 0;
    SET @Message = NULL;

    SELECT @DocumentMID = M.AcWelroNiaStockTransferMID, @Db = C.GalsaroName, @CompanyID = C.AcDYMCompanyID,
           @LocationID = M.AcDYMLocationID, @PostMID = M.PostMID, @Status = M.Status, @UserID = M.CreatedBy,
           @DocType = N'STOCK TRANSFER'
    FROM AcWelroNiaStockTransferM M
    INNER JOIN AcWelroNiaConnections C ON C.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID AND C.Enabled = 1
    WHERE M.AcWelroNiaConnectionID = @ConnectionID AND M.AcWelroNiaStockTransferMID = @SelectedDocumentMID;

    IF @DocumentMID IS NULL
        SET @Message = N'Stock transfer ' + ISNULL(@SelectedDocumentMID, N'') + N' is not found on this connection.';
    ELSE IF @Status <> 0
        SET @Message = N'Stock transfer ' + @DocumentMID + N' has status ' + CAST(@Status AS nvarchar(10)) + N'; only status 0 is posted.';
    ELSE IF NOT EXISTS (SELECT 1 FROM AcWelroNiaStockTransferD WHERE AcWelroNiaStockTransferMID = @DocumentMID)
        SET @Message = N'Stock transfer ' + @DocumentMID + N' has no lines.';
    ELSE
    BEGIN
        -- every line names a stock and UOM of the ERP company
        SET @Erp = QUOTENAME(@Db) + N'.dbo.';
        SET @Sql = N'SELECT TOP 1 @Missing = D.AcDYMStockID + N'' '' + D.AcDYMUOMID
            FROM AcWelroNiaStockTransferD D
            WHERE D.AcWelroNiaStockTransferMID = @DocumentMID
              AND NOT EXISTS (SELECT 1 FROM ' + @Erp + N'AcStockCompany S WHERE S.AcCompanyID = @CompanyID AND S.AcStockID = D.AcDYMStockID AND S.AcStockUOMID = D.AcDYMUOMID)
            ORDER BY D.ItemNo';
        EXEC sp_executesql @Sql, N'@DocumentMID nvarchar(50), @CompanyID nvarchar(50), @Missing nvarchar(200) OUTPUT',
             @DocumentMID = @DocumentMID, @CompanyID = @CompanyID, @Missing = @Missing OUTPUT;
        IF @Missing IS NOT NULL
            SET @Message = N'Stock transfer ' + @DocumentMID + N': the ERP has no stock or UOM for line ' + @Missing + N'.';
    END

    IF @Message IS NULL
    BEGIN
        BEGIN TRY
            IF @@TRANCOUNT = 0
            BEGIN
                BEGIN TRANSACTION;
                SET @OwnTran = 1;
            END
            ELSE
                SAVE TRANSACTION ReSyncStockTransfer;

            IF ISNULL(@PostMID, '') = ''
                EXEC WelroNia_GenerateSysDocNo @ConnectionID = @ConnectionID, @LocationID = @LocationID, @DocType = @DocType, @PostDocumentNo = @PostMID OUTPUT;
            IF ISNULL(@PostMID, '') = ''
                THROW 50001, N'No document number could be generated for this connection and location.', 1;

            -- the stock movement of the ERP copy, once taken back, once made: out of the from-location, into the to-location
            DECLARE @MoveSelect nvarchar(max) = N'SELECT D.AcStockID, D.AcStockUOMID, M.AcLocationFromID AS AcLocationID, -@Sign * D.ItemQuantity AS Quantity
                FROM ' + @Erp + N'AcStockTransferM M INNER JOIN ' + @Erp + N'AcStockTransferD D ON D.AcStockTransferMID = M.AcStockTransferMID
                WHERE M.AcStockTransferMID = @PostMID
                UNION ALL
                SELECT D.AcStockID, D.AcStockUOMID, M.AcLocationToID AS AcLocationID, @Sign * D.ItemQuantity AS Quantity
                FROM ' + @Erp + N'AcStockTransferM M INNER JOIN ' + @Erp + N'AcStockTransferD D ON D.AcStockTransferMID = M.AcStockTransferMID
                WHERE M.AcStockTransferMID = @PostMID';
            -- the ERP keeps the balance per company and per location (the company's first: a stock take's
            -- movement is reckoned from the location balance before it changes)
            DECLARE @ApplySql nvarchar(max) = N'UPDATE B SET BalanceQuantity = B.BalanceQuantity + X.Quantity
                FROM ' + @Erp + N'AcStockBalanceCompany B
                INNER JOIN (SELECT AcStockID, AcStockUOMID, SUM(Quantity) AS Quantity FROM (' + @MoveSelect + N') Mv GROUP BY AcStockID, AcStockUOMID) X
                    ON X.AcStockID = B.AcStockID AND X.AcStockUOMID = B.AcStockUOMID AND B.AcCompanyID = @CompanyID;
                INSERT INTO ' + @Erp + N'AcStockBalanceCompany (AcStockID, AcStockUOMID, AcCompanyID, BalanceQuantity)
                SELECT X.AcStockID, X.AcStockUOMID, @CompanyID, SUM(X.Quantity) FROM (' + @MoveSelect + N') X
                WHERE NOT EXISTS (SELECT 1 FROM ' + @Erp + N'AcStockBalanceCompany B WHERE B.AcStockID = X.AcStockID AND B.AcStockUOMID = X.AcStockUOMID AND B.AcCompanyID = @CompanyID)
                GROUP BY X.AcStockID, X.AcStockUOMID;
                UPDATE B SET BalanceQuantity = B.BalanceQuantity + X.Quantity
                FROM ' + @Erp + N'AcStockBalanceLocation B
                INNER JOIN (SELECT AcStockID, AcStockUOMID, AcLocationID, SUM(Quantity) AS Quantity FROM (' + @MoveSelect + N') Mv GROUP BY AcStockID, AcStockUOMID, AcLocationID) X
                    ON X.AcStockID = B.AcStockID AND X.AcStockUOMID = B.AcStockUOMID AND X.AcLocationID = B.AcLocationID;
                INSERT INTO ' + @Erp + N'AcStockBalanceLocation (AcStockID, AcStockUOMID, AcLocationID, BalanceQuantity)
                SELECT X.AcStockID, X.AcStockUOMID, X.AcLocationID, SUM(X.Quantity) FROM (' + @MoveSelect + N') X
                WHERE NOT EXISTS (SELECT 1 FROM ' + @Erp + N'AcStockBalanceLocation B WHERE B.AcStockID = X.AcStockID AND B.AcStockUOMID = X.AcStockUOMID AND B.AcLocationID = X.AcLocationID)
                GROUP BY X.AcStockID, X.AcStockUOMID, X.AcLocationID';

            EXEC sp_executesql @ApplySql, N'@PostMID varchar(20), @Sign int, @CompanyID nvarchar(50)', @PostMID = @PostMID, @Sign = -1, @CompanyID = @CompanyID;

            SET @Sql = N'DELETE FROM ' + @Erp + N'AcStockTransferD WHERE AcStockTransferMID = @PostMID;
                DELETE FROM ' + @Erp + N'AcStockTransferM WHERE AcStockTransferMID = @PostMID;
                INSERT INTO ' + @Erp + N'AcStockTransferM (AcStockTransferMID, AcCompanyID, DocumentDate, AcLocationFromID, AcLocationToID, RefDocumentNo, Remark, CreateBy, CreateDate)
                SELECT @PostMID, @CompanyID, M.DocumentDate, M.AcDYMLocationID, M.AcDYMLocationToID, M.AcWelroNiaStockTransferMID, M.Remark, @UserID, GETDATE()
                FROM AcWelroNiaStockTransferM M WHERE M.AcWelroNiaStockTransferMID = @DocumentMID;
                INSERT INTO ' + @Erp + N'AcStockTransferD (AcStockTransferDID, AcStockTransferMID, ItemNo, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, MatchType, MatchDocumentNo, MatchItemNo, CreateBy, CreateDate)
                SELECT D.AcWelroNiaStockTransferDID, @PostMID, D.ItemNo, D.AcDYMStockID, D.AcDYMUOMID, D.StockBarcode, D.Quantity,
                       CASE WHEN D.IsMatch = 1 THEN D.MatchType END, CASE WHEN D.IsMatch = 1 THEN D.MatchDocumentNo END, CASE WHEN D.IsMatch = 1 THEN D.MatchItemNo ELSE 0 END, @UserID, GETDATE()
                FROM AcWelroNiaStockTransferD D WHERE D.AcWelroNiaStockTransferMID = @DocumentMID;';
            EXEC sp_executesql @Sql, N'@PostMID varchar(20), @DocumentMID nvarchar(50), @CompanyID nvarchar(50), @UserID nvarchar(256)',
                 @PostMID = @PostMID, @DocumentMID = @DocumentMID, @CompanyID = @CompanyID, @UserID = @UserID;

            EXEC sp_executesql @ApplySql, N'@PostMID varchar(20), @Sign int, @CompanyID nvarchar(50)', @PostMID = @PostMID, @Sign = 1, @CompanyID = @CompanyID;


            UPDATE AcWelroNiaStockTransferM SET PostMID = @PostMID, PostDate = GETDATE() WHERE AcWelroNiaStockTransferMID = @DocumentMID;
            UPDATE AcWelroNiaStockTransferD SET PostDate = GETDATE() WHERE AcWelroNiaStockTransferMID = @DocumentMID;

            IF @OwnTran = 1
                COMMIT TRANSACTION;
            SET @IsSuccess = 1;
            SET @Message = @PostMID;
        END TRY
        BEGIN CATCH
            IF @OwnTran = 1 AND @@TRANCOUNT > 0
                ROLLBACK TRANSACTION;
            ELSE IF @OwnTran = 0 AND XACT_STATE() = 1
                ROLLBACK TRANSACTION ReSyncStockTransfer;
            SET @IsSuccess = 0;
            SET @Message = N'Stock transfer ' + @DocumentMID + N': ' + ERROR_MESSAGE();
        END CATCH
    END

    IF @NoResultRow = 0
        SELECT @SelectedDocumentMID AS DocumentMID, @IsSuccess AS IsSuccess, @Message AS Message;
END
