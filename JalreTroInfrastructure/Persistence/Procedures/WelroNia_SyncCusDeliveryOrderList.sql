CREATE OR ALTER PROCEDURE WelroNia_SyncCusDeliveryOrderList
    @ConnectionID nvarchar(50) = NULL,
    @SelectedDocumentMID nvarchar(50) = N''
AS
BEGIN
    -- Posts the pending delivery orders into the ERP database of their connection (header and lines;
    -- matched lines carry the source document and item they were made from, which lowers that
    -- line's open balance) and marks each synced with its ERP document number. Pending: posted on
    -- the terminal (Status 0) and not yet synced (no PostDate), on an enabled connection.
    -- @ConnectionID is the connection, or the ERP configuration of its connections; none (as the
    -- recurring job calls it) takes every connection. @SelectedDocumentMID limits the run to one
    -- document. One row per document: DocumentMID, IsSuccess, Message. A document that fails leaves
    -- nothing behind and does not stop the others.
    SET NOCOUNT ON;

    DECLARE @Result TABLE (DocumentMID nvarchar(100), IsSuccess bit, Message nvarchar(max));
    DECLARE @Pending TABLE (RowNo int IDENTITY(1, 1), ConnectionID nvarchar(50), DocumentMID nvarchar(50));
    DECLARE @RowNo int = 1, @RowCount int, @MID nvarchar(50), @DocConnectionID nvarchar(50), @IsSuccess bit, @Message nvarchar(4000);

    INSERT INTO @Pending (ConnectionID, DocumentMID)
    SELECT M.AcWelroNiaConnectionID, M.AcWelroNiaCusDeliveryOrderMID
    FROM AcWelroNiaCusDeliveryOrderM M
    JOIN AcWelroNiaConnections C ON C.AcWelroNiaConnectionID = M.AcWelroNiaConnectionID
    WHERE C.Enabled = 1 AND M.Status = 0 AND M.PostDate IS NULL AND M.DeletedOn IS NULL
      AND (ISNULL(@ConnectionID, N'') = N'' OR C.AcWelroNiaConnectionID = @ConnectionID OR C.AcGalsaroConfigurationID = @ConnectionID)
      AND (ISNULL(@SelectedDocumentMID, N'') = N'' OR M.AcWelroNiaCusDeliveryOrderMID = @SelectedDocumentMID)
    ORDER BY M.DocumentDate, M.AcWelroNiaCusDeliveryOrderMID;
    SELECT @RowCount = COUNT(*) FROM @Pending;

    WHILE @RowNo <= @RowCount
    BEGIN
        SELECT @MID = DocumentMID, @DocConnectionID = ConnectionID FROM @Pending WHERE RowNo = @RowNo;
        SET @RowNo = @RowNo + 1;

        EXEC WelroNia_ReSyncCusDeliveryOrder @ConnectionID = @DocConnectionID, @SelectedDocumentMID = @MID,
             @NoResultRow = 1, @IsSuccess = @IsSuccess OUTPUT, @Message = @Message OUTPUT;
        -- a pending document is synced for the first time, so its message says synced, not resynced
        IF @IsSuccess = 1
            SELECT @Message = N'Delivery order ' + @MID + N' synced to GalsaRo as ' + PostMID + N'.'
            FROM AcWelroNiaCusDeliveryOrderM WHERE AcWelroNiaCusDeliveryOrderMID = @MID;
        INSERT INTO @Result (DocumentMID, IsSuccess, Message) VALUES (@MID, @IsSuccess, @Message);
    END

    -- With nothing pending, one row says so: the upload keeps its new orders only when this answers a row.
    IF @RowCount = 0
        INSERT INTO @Result (DocumentMID, IsSuccess, Message)
        VALUES (N'Connection ID : ' + ISNULL(@ConnectionID, N''), 1, N'No pending Delivery Order to sync to GalsaRo.');

    SELECT DocumentMID, IsSuccess, Message FROM @Result;
END
