-- Posts the pending stock-take cycles (closed, not yet posted) into the ERP: those of the
-- connection, or of every enabled connection when none is given (the recurring job), or only the
-- selected cycle. One row per cycle: DocumentMID (the cycle ID), IsSuccess, Message (the ERP number
-- or the reason), and the cycle's stored line count and quantity.
CREATE OR ALTER PROCEDURE WelroNia_SyncStockTakeCycleList
    @ConnectionID nvarchar(50) = NULL,
    @SelectedDocumentMID nvarchar(50) = ''
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Pending TABLE (RowNo int IDENTITY(1, 1) PRIMARY KEY, ConnectionID nvarchar(50), DocumentMID nvarchar(50));
    DECLARE @Result TABLE (RowNo int IDENTITY(1, 1) PRIMARY KEY, DocumentMID nvarchar(50), IsSuccess bit, Message nvarchar(4000));
    DECLARE @Row int = 1, @Count int, @DocConnectionID nvarchar(50), @DocumentMID nvarchar(50), @IsSuccess bit, @Message nvarchar(4000);

    INSERT INTO @Pending (ConnectionID, DocumentMID)
    SELECT M.AcWelroNiaConnectionID, M.AcWelroNiaStockTakeCycleID
    FROM AcWelroNiaStockTakeCycle M
    INNER JOIN AcWelroNiaConnections C ON C.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID AND C.Enabled = 1
    WHERE (ISNULL(@ConnectionID, N'') = N'' OR M.AcWelroNiaConnectionID = @ConnectionID)
      AND (ISNULL(@SelectedDocumentMID, N'') = N'' OR M.AcWelroNiaStockTakeCycleID = @SelectedDocumentMID)
      AND M.IsClosed = 1 AND M.PostDate IS NULL
    ORDER BY M.CreatedOn, M.AcWelroNiaStockTakeCycleID;

    SELECT @Count = COUNT(*) FROM @Pending;
    WHILE @Row <= @Count
    BEGIN
        SELECT @DocConnectionID = ConnectionID, @DocumentMID = DocumentMID FROM @Pending WHERE RowNo = @Row;
        EXEC WelroNia_ReSyncStockTakeCycle @ConnectionID = @DocConnectionID, @SelectedDocumentMID = @DocumentMID,
             @NoResultRow = 1, @IsSuccess = @IsSuccess OUTPUT, @Message = @Message OUTPUT;
        INSERT INTO @Result (DocumentMID, IsSuccess, Message) VALUES (@DocumentMID, @IsSuccess, @Message);
        SET @Row = @Row + 1;
    END

    SELECT R.DocumentMID, R.IsSuccess, R.Message,
           CAST((SELECT COUNT(*) FROM AcWelroNiaStockTakeCycleM CM INNER JOIN AcWelroNiaStockTakeCycleD CD ON CD.AcWelroNiaStockTakeCycleMID = CM.AcWelroNiaStockTakeCycleMID WHERE CM.AcWelroNiaStockTakeCycleID = R.DocumentMID) AS decimal(18, 4)) AS ExistingTotalItems,
           CAST(ISNULL((SELECT SUM(CD.Quantity) FROM AcWelroNiaStockTakeCycleM CM INNER JOIN AcWelroNiaStockTakeCycleD CD ON CD.AcWelroNiaStockTakeCycleMID = CM.AcWelroNiaStockTakeCycleMID WHERE CM.AcWelroNiaStockTakeCycleID = R.DocumentMID), 0) AS decimal(18, 4)) AS ExistingTotalQuantity
    FROM @Result R
    ORDER BY R.RowNo;
END
