-- Posts one closed stock-take cycle into the ERP database of its connection as one ERP stock take
-- holding the lines of all the cycle's count documents, whatever its sync state: an earlier ERP copy
-- under the same number is replaced. It is posted on hold when the connection's setting
-- IsStockTakePostAsHold says so (WelroNia_ProcessStockTakeCycleList applies it later); otherwise the
-- location balances are set to the counted quantities at once. @SelectedDocumentMID is the cycle ID.
-- Returns one row (DocumentMID, IsSuccess, Message); WelroNia_SyncStockTakeCycleList calls it with
-- @NoResultRow = 1 and reads the OUTPUT parameters instead.
CREATE OR ALTER PROCEDURE WelroNia_ReSyncStockTakeCycle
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
            @Missing nvarchar(200), @UserID nvarchar(256), @OwnTran bit = 0, @IsHold nvarchar(1), @IsClosed bit;
    SET @IsSuccess = 0;
    SET @Message = NULL;

    SELECT @DocumentMID = M.AcWelroNiaStockTakeCycleID, @Db = C.GalsaroName, @CompanyID = C.AcDYMCompanyID,
           @LocationID = M.AcDYMLocationID, @PostMID = M.PostMID, @IsClosed = M.IsClosed, @UserID = M.CreatedBy,
           @DocType = N'STOCK TAKE CYCLE',
           @IsHold = CASE WHEN ISNULL((SELECT TOP 1 S.IsStockTakePostAsHold FROM AcWelroNiaSysSettings S WHERE S.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID), 1) = 1 THEN N'Y' ELSE N'N' END
    FROM AcWelroNiaStockTakeCycle M
    INNER JOIN AcWelroNiaConnections C ON C.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID AND C.Enabled = 1
    WHERE M.AcWelroNiaConnectionID = @ConnectionID AND M.AcWelroNiaStockTakeCycleID = @SelectedDocumentMID;

    IF @DocumentMID IS NULL
        SET @Message = N'Stock take cycle ' + ISNULL(@SelectedDocumentMID, N'') + N' is not found on this connection.';
    ELSE IF @IsClosed = 0
        SET @Message = N'Stock take cycle ' + @DocumentMID + N' is not closed; only a closed cycle is posted.';
    ELSE IF NOT EXISTS (SELECT 1 FROM AcWelroNiaStockTakeCycleM CM INNER JOIN AcWelroNiaStockTakeCycleD CD ON CD.AcWelroNiaStockTakeCycleMID = CM.AcWelroNiaStockTakeCycleMID WHERE CM.AcWelroNiaStockTakeCycleID = @DocumentMID)
        SET @Message = N'Stock take cycle ' + @DocumentMID + N' has no lines.';
    ELSE
    BEGIN
        -- every line names a stock and UOM of the ERP company
        SET @Erp = QUOTENAME(@Db) + N'.dbo.';
        SET @Sql = N'SELECT TOP 1 @Missing = D.AcDYMStockID + N'' '' + D.AcDYMUOMID
            FROM AcWelroNiaStockTakeCycleM CM
            INNER JOIN AcWelroNiaStockTakeCycleD D ON D.AcWelroNiaStockTakeCycleMID = CM.AcWelroNiaStockTakeCycleMID
            WHERE CM.AcWelroNiaStockTakeCycleID = @DocumentMID
              AND NOT EXISTS (SELECT 1 FROM ' + @Erp + N'AcStockCompany S WHERE S.AcCompanyID = @CompanyID AND S.AcStockID = D.AcDYMStockID AND S.AcStockUOMID = D.AcDYMUOMID)
            ORDER BY CM.DocumentDate, D.ItemNo';
        EXEC sp_executesql @Sql, N'@DocumentMID nvarchar(50), @CompanyID nvarchar(50), @Missing nvarchar(200) OUTPUT',
             @DocumentMID = @DocumentMID, @CompanyID = @CompanyID, @Missing = @Missing OUTPUT;
        IF @Missing IS NOT NULL
            SET @Message = N'Stock take cycle ' + @DocumentMID + N': the ERP has no stock or UOM for line ' + @Missing + N'.';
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
                SAVE TRANSACTION ReSyncStockTakeCycle;

            IF ISNULL(@PostMID, '') = ''
                EXEC WelroNia_GenerateSysDocNo @ConnectionID = @ConnectionID, @LocationID = @LocationID, @DocType = @DocType, @PostDocumentNo = @PostMID OUTPUT;
            IF ISNULL(@PostMID, '') = ''
                THROW 50001, N'No document number could be generated for this connection and location.', 1;

            -- a stock take not on hold sets the location balance to the counted quantity
            DECLARE @MoveSelect nvarchar(max) = N'SELECT D.AcStockID, D.AcStockUOMID, M.AcLocationID AS AcLocationID, SUM(D.ItemQuantity) - ISNULL(MAX(B.BalanceQuantity), 0) AS Quantity
                FROM ' + @Erp + N'AcStockTakeM M
                INNER JOIN ' + @Erp + N'AcStockTakeD D ON D.AcStockTakeMID = M.AcStockTakeMID
                LEFT JOIN ' + @Erp + N'AcStockBalanceLocation B ON B.AcStockID = D.AcStockID AND B.AcStockUOMID = D.AcStockUOMID AND B.AcLocationID = M.AcLocationID
                WHERE M.AcStockTakeMID = @PostMID AND M.IsHold = N''N'' AND @Sign = 1
                GROUP BY D.AcStockID, D.AcStockUOMID, M.AcLocationID';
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

            SET @Sql = N'DELETE FROM ' + @Erp + N'AcStockTakeD WHERE AcStockTakeMID = @PostMID;
                DELETE FROM ' + @Erp + N'AcStockTakeM WHERE AcStockTakeMID = @PostMID;
                INSERT INTO ' + @Erp + N'AcStockTakeM (AcStockTakeMID, AcCompanyID, DocumentDate, AcLocationID, RefDocumentNo, Remark, IsHold, CreateBy, CreateDate)
                SELECT @PostMID, @CompanyID, ISNULL((SELECT MAX(CM.DocumentDate) FROM AcWelroNiaStockTakeCycleM CM WHERE CM.AcWelroNiaStockTakeCycleID = M.AcWelroNiaStockTakeCycleID), M.CreatedOn),
                       M.AcDYMLocationID, M.AcWelroNiaStockTakeCycleID, M.Remark, @IsHold, @UserID, GETDATE()
                FROM AcWelroNiaStockTakeCycle M WHERE M.AcWelroNiaStockTakeCycleID = @DocumentMID;
                INSERT INTO ' + @Erp + N'AcStockTakeD (AcStockTakeDID, AcStockTakeMID, ItemNo, AcStockID, AcStockUOMID, StockBarcode, ItemQuantity, OldQuantity, CreateBy, CreateDate)
                SELECT D.AcWelroNiaStockTakeCycleDID, @PostMID, ROW_NUMBER() OVER (ORDER BY CM.DocumentDate, CM.AcWelroNiaStockTakeCycleMID, D.ItemNo),
                       D.AcDYMStockID, D.AcDYMUOMID, D.StockBarcode, D.Quantity, D.OldQuantity, @UserID, GETDATE()
                FROM AcWelroNiaStockTakeCycleM CM
                INNER JOIN AcWelroNiaStockTakeCycleD D ON D.AcWelroNiaStockTakeCycleMID = CM.AcWelroNiaStockTakeCycleMID
                WHERE CM.AcWelroNiaStockTakeCycleID = @DocumentMID;';
            EXEC sp_executesql @Sql, N'@PostMID varchar(20), @DocumentMID nvarchar(50), @CompanyID nvarchar(50), @UserID nvarchar(256), @IsHold nvarchar(1)',
                 @PostMID = @PostMID, @DocumentMID = @DocumentMID, @CompanyID = @CompanyID, @UserID = @UserID, @IsHold = @IsHold;

            EXEC sp_executesql @ApplySql, N'@PostMID varchar(20), @Sign int, @CompanyID nvarchar(50)', @PostMID = @PostMID, @Sign = 1, @CompanyID = @CompanyID;


            UPDATE AcWelroNiaStockTakeCycle SET PostMID = @PostMID, PostDate = GETDATE() WHERE AcWelroNiaStockTakeCycleID = @DocumentMID;
            UPDATE AcWelroNiaStockTakeCycleM SET PostDate = GETDATE() WHERE AcWelroNiaStockTakeCycleID = @DocumentMID;
            UPDATE AcWelroNiaStockTakeCycleD SET PostDate = GETDATE()
            WHERE AcWelroNiaStockTakeCycleMID IN (SELECT AcWelroNiaStockTakeCycleMID FROM AcWelroNiaStockTakeCycleM WHERE AcWelroNiaStockTakeCycleID = @DocumentMID);

            IF @OwnTran = 1
                COMMIT TRANSACTION;
            SET @IsSuccess = 1;
            SET @Message = @PostMID;
        END TRY
        BEGIN CATCH
            IF @OwnTran = 1 AND @@TRANCOUNT > 0
                ROLLBACK TRANSACTION;
            ELSE IF @OwnTran = 0 AND XACT_STATE() = 1
                ROLLBACK TRANSACTION ReSyncStockTakeCycle;
            SET @IsSuccess = 0;
            SET @Message = N'Stock take cycle ' + @DocumentMID + N': ' + ERROR_MESSAGE();
        END CATCH
    END

    IF @NoResultRow = 0
        SELECT @SelectedDocumentMID AS DocumentMID, @IsSuccess AS IsSuccess, @Message AS Message;
END
