-- The recurring job "ProcessStockTakeList". For every enabled connection whose settings enable
-- stock-take processing (IsEnableStockTakeProcess), each stock take already posted to the ERP that
-- still has pending lines is processed there: the location balances are set to the counted
-- quantities. With IsStockTakeProcessAsHold the ERP stock take stays on hold and its lines stay
-- pending, so it is processed again on the next run until the setting is turned off; otherwise the
-- ERP stock take leaves hold and its lines are no longer pending.
CREATE OR ALTER PROCEDURE WelroNia_ProcessStockTakeList
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Docs TABLE (RowNo int IDENTITY(1, 1) PRIMARY KEY, DocumentID nvarchar(50), PostMID nvarchar(20), Db nvarchar(128), CompanyID nvarchar(50), AsHold bit);
    DECLARE @Row int = 1, @Count int, @DocumentID nvarchar(50), @PostMID nvarchar(20), @Db nvarchar(128), @CompanyID nvarchar(50),
            @AsHold bit, @Erp nvarchar(200), @Sql nvarchar(max), @MoveSelect nvarchar(max);

    INSERT INTO @Docs (DocumentID, PostMID, Db, CompanyID, AsHold)
    SELECT M.AcWelroNiaStockTakeMID, M.PostMID, C.GalsaroName, C.AcDYMCompanyID, S.IsStockTakeProcessAsHold
    FROM AcWelroNiaStockTakeM M
    INNER JOIN AcWelroNiaConnections C ON C.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID AND C.Enabled = 1
    INNER JOIN AcWelroNiaSysSettings S ON S.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID AND S.IsEnableStockTakeProcess = 1
    WHERE M.PostDate IS NOT NULL AND ISNULL(M.PostMID, N'') <> N''
      AND EXISTS (SELECT 1 FROM AcWelroNiaStockTakeD D WHERE D.AcWelroNiaStockTakeMID = M.AcWelroNiaStockTakeMID AND D.IsPending = 1)
    ORDER BY M.AcWelroNiaStockTakeMID;

    SELECT @Count = COUNT(*) FROM @Docs;
    WHILE @Row <= @Count
    BEGIN
        SELECT @DocumentID = DocumentID, @PostMID = PostMID, @Db = Db, @CompanyID = CompanyID, @AsHold = AsHold FROM @Docs WHERE RowNo = @Row;
        SET @Erp = QUOTENAME(@Db) + N'.dbo.';
        BEGIN TRY
            -- the counted quantities become the location balances
            SET @MoveSelect = N'SELECT D.AcStockID, D.AcStockUOMID, M.AcLocationID AS AcLocationID, SUM(D.ItemQuantity) - ISNULL(MAX(B.BalanceQuantity), 0) AS Quantity
                FROM ' + @Erp + N'AcStockTakeM M
                INNER JOIN ' + @Erp + N'AcStockTakeD D ON D.AcStockTakeMID = M.AcStockTakeMID
                LEFT JOIN ' + @Erp + N'AcStockBalanceLocation B ON B.AcStockID = D.AcStockID AND B.AcStockUOMID = D.AcStockUOMID AND B.AcLocationID = M.AcLocationID
                WHERE M.AcStockTakeMID = @PostMID
                GROUP BY D.AcStockID, D.AcStockUOMID, M.AcLocationID';

            BEGIN TRANSACTION;
                -- the ERP keeps the balance per company and per location (the company's first: a stock take's
                -- movement is reckoned from the location balance before it changes)
                SET @Sql = N'UPDATE B SET BalanceQuantity = B.BalanceQuantity + X.Quantity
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
                EXEC sp_executesql @Sql, N'@PostMID nvarchar(20), @CompanyID nvarchar(50)', @PostMID = @PostMID, @CompanyID = @CompanyID;

                SET @Sql = N'UPDATE ' + @Erp + N'AcStockTakeM SET IsHold = CASE WHEN @AsHold = 1 THEN N''Y'' ELSE N''N'' END WHERE AcStockTakeMID = @PostMID';
                EXEC sp_executesql @Sql, N'@PostMID nvarchar(20), @AsHold bit', @PostMID = @PostMID, @AsHold = @AsHold;
                UPDATE AcWelroNiaStockTakeD SET IsPending = 0 WHERE AcWelroNiaStockTakeMID = @DocumentID AND @AsHold = 0;
            COMMIT TRANSACTION;
        END TRY
        BEGIN CATCH
            IF @@TRANCOUNT > 0
                ROLLBACK TRANSACTION;
            PRINT N'WelroNia_ProcessStockTakeList: ' + @DocumentID + N': ' + ERROR_MESSAGE();
        END CATCH
        SET @Row = @Row + 1;
    END
END
