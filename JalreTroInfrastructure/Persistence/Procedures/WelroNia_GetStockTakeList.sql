-- One page of the connection's stock takes, as AcWelroNiaStockTakeM rows with TotalItems
-- (rows matching the filter), TotalPages, and the counts of lines awaiting a recount (TotalPendingItem)
-- and not (TotalVerifiedItem) on every row. Pages count from 1; @PagePerRow below 1
-- gives everything on one page. @Status 0 is every status. @AssignStatus: 0 all, 1 unassigned, 2 assigned,
-- 3 assigned to @AcUserID, 4 assigned to another than @AcUserID, 5 unassigned or assigned to
-- @AcUserID. @SortBy:
-- DocumentDate, DocumentMID or CreatedOn, each optionally followed by " desc" (default: newest first).
CREATE OR ALTER PROCEDURE WelroNia_GetStockTakeList
    @PageNumber int,
    @PagePerRow int,
    @SearchText nvarchar(200),
    @ConnectionID nvarchar(50),
    @LocationID nvarchar(50),
    @SortBy nvarchar(100),
    @StartDate datetime,
    @EndDate datetime,
    @Status int,
    @AssignStatus int,
    @AcUserID nvarchar(450)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Page int = CASE WHEN ISNULL(@PageNumber, 0) < 1 THEN 1 ELSE @PageNumber END;
    DECLARE @Rows int = CASE WHEN ISNULL(@PagePerRow, 0) < 1 THEN 1000000 ELSE @PagePerRow END;
    DECLARE @Search nvarchar(202) = N'%' + ISNULL(@SearchText, N'') + N'%';
    DECLARE @Sort nvarchar(100) = LOWER(LTRIM(RTRIM(ISNULL(@SortBy, N''))));

    SELECT M.*, COUNT(*) OVER () AS TotalItems, (COUNT(*) OVER () + @Rows - 1) / @Rows AS TotalPages,
           (SELECT COUNT(*) FROM AcWelroNiaStockTakeD D WHERE D.AcWelroNiaStockTakeMID = M.AcWelroNiaStockTakeMID AND D.IsPendingReStockTake = 1) AS TotalPendingItem,
           (SELECT COUNT(*) FROM AcWelroNiaStockTakeD D WHERE D.AcWelroNiaStockTakeMID = M.AcWelroNiaStockTakeMID AND D.IsPendingReStockTake = 0) AS TotalVerifiedItem
    FROM AcWelroNiaStockTakeM M
    WHERE M.AcWelroNiaConnectionID = @ConnectionID
      AND (ISNULL(@LocationID, N'') = N'' OR M.AcDYMLocationID = @LocationID)
      AND (@StartDate IS NULL OR M.DocumentDate >= CAST(@StartDate AS date))
      AND (@EndDate IS NULL OR M.DocumentDate < DATEADD(day, 1, CAST(@EndDate AS date)))
      AND (ISNULL(@Status, 0) = 0 OR M.Status = @Status)
      AND (ISNULL(@AssignStatus, 0) = 0
           OR (@AssignStatus = 1 AND ISNULL(M.AssignedTo, N'') = N'')
           OR (@AssignStatus = 2 AND ISNULL(M.AssignedTo, N'') <> N'')
           OR (@AssignStatus = 3 AND M.AssignedTo = @AcUserID)
           OR (@AssignStatus = 4 AND ISNULL(M.AssignedTo, N'') NOT IN (N'', ISNULL(@AcUserID, N'')))
           OR (@AssignStatus = 5 AND (ISNULL(M.AssignedTo, N'') = N'' OR M.AssignedTo = @AcUserID)))
      AND (M.AcWelroNiaStockTakeMID LIKE @Search OR ISNULL(M.PostMID, N'') LIKE @Search
           OR ISNULL(M.Remark, N'') LIKE @Search OR M.AcWelroNiaTerminalID LIKE @Search)
    ORDER BY
        CASE WHEN @Sort = N'documentdate' THEN M.DocumentDate END,
        CASE WHEN @Sort IN (N'', N'documentdate desc') THEN M.DocumentDate END DESC,
        CASE WHEN @Sort = N'documentmid' THEN M.AcWelroNiaStockTakeMID END,
        CASE WHEN @Sort = N'documentmid desc' THEN M.AcWelroNiaStockTakeMID END DESC,
        CASE WHEN @Sort = N'createdon' THEN M.CreatedOn END,
        CASE WHEN @Sort = N'createdon desc' THEN M.CreatedOn END DESC,
        M.AcWelroNiaStockTakeMID
    OFFSET (@Page - 1) * @Rows ROWS FETCH NEXT @Rows ROWS ONLY;
END
