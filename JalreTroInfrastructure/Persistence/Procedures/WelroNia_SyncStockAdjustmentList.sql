-- Posts the pending stock adjustments (status 0, not yet posted) into the ERP: those of the
-- connection, or of every enabled connection when none is given (the recurring job), or only the
-- selected one. One row per document: DocumentMID, IsSuccess, Message (the ERP number or the
-- reason), and the document's stored line count and quantity.
CREATE OR ALTER PROCEDURE WelroNia_SyncStockAdjustmentList
    @ConnectionID nvarchar(50) = NULL,
    @SelectedDocumentMID nvarchar(50) = ''
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Pending TABLE (RowNo int IDENTITY(1, 1) PRIMARY KEY, ConnectionID nvarchar(50), DocumentMID nvarchar(50));
    DECLARE @Result TABLE (RowNo int IDENTITY(1, 1) PRIMARY KEY, DocumentMID nvarchar(50), IsSuccess bit, Message nvarchar(4000));
    DECLARE @Row int = 1, @Count int, @DocConnectionID nvarchar(50), @DocumentMID nvarchar(50), @IsSuccess bit, @Message nvarchar(4000);

    INSERT INTO @Pending (ConnectionID, DocumentMID)
    SELECT M.AcWelroNiaConnectionID, M.AcWelroNiaStockAdjustmentMID
    FROM AcWelroNiaStockAdjustmentM M
    INNER JOIN AcWelroNiaConnections C ON C.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID AND C.Enabled = 1
    WHERE (ISNULL(@ConnectionID, N'') = N'' OR M.AcWelroNiaConnectionID = @ConnectionID)
      AND (ISNULL(@SelectedDocumentMID, N'') = N'' OR M.AcWelroNiaStockAdjustmentMID = @SelectedDocumentMID)
      AND M.Status = 0 AND M.PostDate IS NULL
    ORDER BY M.DocumentDate, M.AcWelroNiaStockAdjustmentMID;

    SELECT @Count = COUNT(*) FROM @Pending;
    WHILE @Row <= @Count
    BEGIN
        SELECT @DocConnectionID = ConnectionID, @DocumentMID = DocumentMID FROM @Pending WHERE RowNo = @Row;
        EXEC WelroNia_ReSyncStockAdjustment @ConnectionID = @DocConnectionID, @SelectedDocumentMID = @DocumentMID,
             @NoResultRow = 1, @IsSuccess = @IsSuccess OUTPUT, @Message = @Message OUTPUT;
        INSERT INTO @Result (DocumentMID, IsSuccess, Message) VALUES (@DocumentMID, @IsSuccess, @Message);
        SET @Row = @Row + 1;
    END

    SELECT R.DocumentMID, R.IsSuccess, R.Message,
           CAST(M.TotalItem AS decimal(18, 4)) AS ExistingTotalItems,
           CAST(ISNULL((SELECT SUM(D.Quantity) FROM AcWelroNiaStockAdjustmentD D WHERE D.AcWelroNiaStockAdjustmentMID = R.DocumentMID), 0) AS decimal(18, 4)) AS ExistingTotalQuantity
    FROM @Result R
    INNER JOIN AcWelroNiaStockAdjustmentM M ON M.AcWelroNiaStockAdjustmentMID = R.DocumentMID
    ORDER BY R.RowNo;
END
