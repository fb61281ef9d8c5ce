-- Posts one stock adjustment into the ERP database of its connection, whatever its sync state: an
-- earlier ERP copy under the same number is taken back (with its stock movement) and written anew.
-- The ERP number is the document's PostMID, or the next number of its series when it has none.
-- Returns one row (DocumentMID, IsSuccess, Message); WelroNia_SyncStockAdjustmentList calls it with
-- @NoResultRow = 1 and reads the OUTPUT parameters instead.
CREATE OR ALTER PROCEDURE WelroNia_ReSyncStockAdjustment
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

    SELECT @DocumentMID = M.AcWelroNiaStockAdjustmentMID, @Db = C.GalsaroName, @CompanyID = C.AcDYMCompanyID,
           @LocationID = M.AcDYMLocationID, @PostMID = M.PostMID, @Status = M.Status, @UserID = M.CreatedBy,
           @DocType = CASE WHEN M.IsPendingApproval = 1 THEN N'STOCK ADJUSTMENT APPROVAL' ELSE N'STOCK ADJUSTMENT' END
    FROM AcWelroNiaStockAdjustmentM M
    INNER JOIN AcWelroNiaConnections C ON C.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID AND C.Enabled = 1
    WHERE M.AcWelroNiaConnectionID = @ConnectionID AND M.AcWelroNiaStockAdjustmentMID = @SelectedDocumentMID;

    IF @DocumentMID IS NULL
        SET @Message = N'Stock adjustment ' + ISNULL(@SelectedDocumentMID, N'') + N' is not found on this connection.';
    ELSE IF @Status <> 0
        SET @Message = N'Stock adjustment ' + @DocumentMID + N' has status ' + CAST(@Status AS nvarchar(10)) + N'; only status 0 is posted.';
    ELSE IF NOT EXISTS (SELECT 1 FROM AcWelroNiaStockAdjustmentD WHERE AcWelroNiaStockAdjustmentMID = @DocumentMID)
        SET @Message = N'Stock adjustment ' + @DocumentMID + N' has no lines.';
    ELSE
    BEGIN
        -- every line names a stock/UOM of the ERP company and an adjustment type the ERP knows
        SET @Erp = QUOTENAME(@Db) + N'.dbo.';
        SET @Sql = N'SELECT TOP 1 @Missing = D.AcDYMStockID + N'' '' + ISNULL(D.AcDYMUOMID, N'''') + N'' '' + ISNULL(D.AcDYMAdjustmentTypeID, N'''')
            FROM AcWelroNiaStockAdjustmentD D
            WHERE D.AcWelroNiaStockAdjustmentMID = @DocumentMID
              AND (NOT EXISTS (SELECT 1 FROM ' + @Erp + N'AcStockCompany S WHERE S.AcCompanyID = @CompanyID AND S.AcStockID = D.AcDYMStockID AND S.AcStockUOMID = D.AcDYMUOMID)
                   OR NOT EXISTS (SELECT 1 FROM ' + @Erp + N'AcStockAdjustmentType T WHERE T.AcStockAdjustmentTypeID = D.AcDYMAdjustmentTypeID))
            ORDER BY D.ItemNo';
        EXEC sp_executesql @Sql, N'@DocumentMID nvarchar(50), @CompanyID nvarchar(50), @Missing nvarchar(200) OUTPUT',
             @DocumentMID = @DocumentMID, @CompanyID = @CompanyID, @Missing = @Missing OUTPUT;
        IF @Missing IS NOT NULL
            SET @Message = N'Stock adjustment ' + @DocumentMID + N': the ERP has no stock, UOM or adjustment type for line ' + @Missing + N'.';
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
                SAVE TRANSACTION ReSyncStockAdjustment;

            IF ISNULL(@PostMID, '') = ''
                EXEC WelroNia_GenerateSysDocNo @ConnectionID = @ConnectionID, @LocationID = @LocationID, @DocType = @DocType, @PostDocumentNo = @PostMID OUTPUT;
            IF ISNULL(@PostMID, '') = ''
                THROW 50001, N'No document number could be generated for this connection and location.', 1;

            -- the stock movement of the ERP copy (approved documents only; each line signed by its
            -- adjustment type), once taken back, once made
            DECLARE @MoveSelect nvarchar(max) = N'SELECT D.AcStockID, D.AcStockUOMID, M.AcLocationID AS AcLocationID, @Sign * D.ItemQuantity * CASE WHEN D.AdjustmentFactor < 0 THEN -1 ELSE 1 END AS Quantity
                FROM ' + @Erp + N'AcStockAdjustmentM M
                INNER JOIN ' + @Erp + N'AcStockAdjustmentD D ON D.AcStockAdjustmentMID = M.AcStockAdjustmentMID
                WHERE M.AcStockAdjustmentMID = @PostMID AND M.IsPendingApproval = N''N''';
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

            SET @Sql = N'DELETE FROM ' + @Erp + N'AcStockAdjustmentD WHERE AcStockAdjustmentMID = @PostMID;
                DELETE FROM ' + @Erp + N'AcStockAdjustmentM WHERE AcStockAdjustmentMID = @PostMID;
                INSERT INTO ' + @Erp + N'AcStockAdjustmentM (AcStockAdjustmentMID, AcCompanyID, DocumentDate, AcLocationID, AcStockDepartmentID, RefDocumentNo, Remark, IsPendingApproval, CreateBy, CreateDate)
                SELECT @PostMID, @CompanyID, M.DocumentDate, M.AcDYMLocationID, M.AcDYMStockDepartmentID, M.AcWelroNiaStockAdjustmentMID, M.Remark,
                       CASE WHEN M.IsPendingApproval = 1 THEN N''Y'' ELSE N''N'' END, @UserID, GETDATE()
                FROM AcWelroNiaStockAdjustmentM M WHERE M.AcWelroNiaStockAdjustmentMID = @DocumentMID;
                INSERT INTO ' + @Erp + N'AcStockAdjustmentD (AcStockAdjustmentDID, AcStockAdjustmentMID, ItemNo, AcStockID, AcStockUOMID, AcStockAdjustmentTypeID, AdjustmentFactor, ItemQuantity, CreateBy, CreateDate)
                SELECT D.AcWelroNiaStockAdjustmentDID, @PostMID, D.ItemNo, D.AcDYMStockID, D.AcDYMUOMID, D.AcDYMAdjustmentTypeID,
                       CASE WHEN T.PlusMinus = N''-'' OR T.AdjustmentFactor < 0 THEN -1 ELSE 1 END, D.Quantity, @UserID, GETDATE()
                FROM AcWelroNiaStockAdjustmentD D
                INNER JOIN ' + @Erp + N'AcStockAdjustmentType T ON T.AcStockAdjustmentTypeID = D.AcDYMAdjustmentTypeID
                WHERE D.AcWelroNiaStockAdjustmentMID = @DocumentMID;';
            EXEC sp_executesql @Sql, N'@PostMID varchar(20), @DocumentMID nvarchar(50), @CompanyID nvarchar(50), @UserID nvarchar(256)',
                 @PostMID = @PostMID, @DocumentMID = @DocumentMID, @CompanyID = @CompanyID, @UserID = @UserID;

            EXEC sp_executesql @ApplySql, N'@PostMID varchar(20), @Sign int, @CompanyID nvarchar(50)', @PostMID = @PostMID, @Sign = 1, @CompanyID = @CompanyID;


            UPDATE AcWelroNiaStockAdjustmentM SET PostMID = @PostMID, PostDate = GETDATE() WHERE AcWelroNiaStockAdjustmentMID = @DocumentMID;
            UPDATE AcWelroNiaStockAdjustmentD SET PostDate = GETDATE() WHERE AcWelroNiaStockAdjustmentMID = @DocumentMID;

            IF @OwnTran = 1
                COMMIT TRANSACTION;
            SET @IsSuccess = 1;
            SET @Message = @PostMID;
        END TRY
        BEGIN CATCH
            IF @OwnTran = 1 AND @@TRANCOUNT > 0
                ROLLBACK TRANSACTION;
            ELSE IF @OwnTran = 0 AND XACT_STATE() = 1
                ROLLBACK TRANSACTION ReSyncStockAdjustment;
            SET @IsSuccess = 0;
            SET @Message = N'Stock adjustment ' + @DocumentMID + N': ' + ERROR_MESSAGE();
        END CATCH
    END

    IF @NoResultRow = 0
        SELECT @SelectedDocumentMID AS DocumentMID, @IsSuccess AS IsSuccess, @Message AS Message;
END
