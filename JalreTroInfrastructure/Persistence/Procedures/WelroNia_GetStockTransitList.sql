-- One page of the connection's stock transits, as AcWelroNiaStockTransitM rows with TotalItems
-- (rows matching the filter) and TotalPages on every row. Pages count from 1; @PagePerRow below 1
-- gives everything on one page. @IsSyncedToGalsaRo: 0 all, 1 synced, 2 not synced. @SortBy:
-- DocumentDate, DocumentMID or CreatedOn, each optionally followed by " desc" (default: newest first).
CREATE OR ALTER PROCEDURE WelroNia_GetStockTransitList
    @PageNumber int,
    @PagePerRow int,
    @SearchText nvarchar(200),
    @ConnectionID nvarchar(50),
    @LocationFromID nvarchar(50),
    @LocationToID nvarchar(50),
    @LocationTransitID nvarchar(50),
    @SortBy nvarchar(100),
    @IsSyncedToGalsaRo int,
    @StartDate datetime,
    @EndDate datetime
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Page int = CASE WHEN ISNULL(@PageNumber, 0) < 1 THEN 1 ELSE @PageNumber END;
    DECLARE @Rows int = CASE WHEN ISNULL(@PagePerRow, 0) < 1 THEN 1000000 ELSE @PagePerRow END;
    DECLARE @Search nvarchar(202) = N'%' + ISNULL(@SearchText, N'') + N'%';
    DECLARE @Sort nvarchar(100) = LOWER(LTRIM(RTRIM(ISNULL(@SortBy, N''))));

    SELECT M.*, COUNT(*) OVER () AS TotalItems, (COUNT(*) OVER () + @Rows - 1) / @Rows AS TotalPages
    FROM AcWelroNiaStockTransitM M
    WHERE M.AcWelroNiaConnectionID = @ConnectionID
      AND (ISNULL(@LocationFromID, N'') = N'' OR M.AcDYMLocationID = @LocationFromID)
      AND (ISNULL(@LocationToID, N'') = N'' OR M.AcDYMLocationToID = @LocationToID)
      AND (ISNULL(@LocationTransitID, N'') = N'' OR M.AcDYMLocationTransitID = @LocationTransitID)
      AND (@StartDate IS NULL OR M.DocumentDate >= CAST(@StartDate AS date))
      AND (@EndDate IS NULL OR M.DocumentDate < DATEADD(day, 1, CAST(@EndDate AS date)))
      AND (ISNULL(@IsSyncedToGalsaRo, 0) = 0
           OR (@IsSyncedToGalsaRo = 1 AND M.PostDate IS NOT NULL AND ISNULL(M.PostMID, N'') <> N'')
           OR (@IsSyncedToGalsaRo = 2 AND (M.PostDate IS NULL OR ISNULL(M.PostMID, N'') = N'')))
      AND (M.AcWelroNiaStockTransitMID LIKE @Search OR ISNULL(M.PostMID, N'') LIKE @Search
           OR ISNULL(M.Remark, N'') LIKE @Search OR M.AcWelroNiaTerminalID LIKE @Search)
    ORDER BY
        CASE WHEN @Sort = N'documentdate' THEN M.DocumentDate END,
        CASE WHEN @Sort IN (N'', N'documentdate desc') THEN M.DocumentDate END DESC,
        CASE WHEN @Sort = N'documentmid' THEN M.AcWelroNiaStockTransitMID END,
        CASE WHEN @Sort = N'documentmid desc' THEN M.AcWelroNiaStockTransitMID END DESC,
        CASE WHEN @Sort = N'createdon' THEN M.CreatedOn END,
        CASE WHEN @Sort = N'createdon desc' THEN M.CreatedOn END DESC,
        M.AcWelroNiaStockTransitMID
    OFFSET (@Page - 1) * @Rows ROWS FETCH NEXT @Rows ROWS ONLY;
END
