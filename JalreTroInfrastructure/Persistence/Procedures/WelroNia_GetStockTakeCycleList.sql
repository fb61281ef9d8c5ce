-- One page of the connection's stock-take cycles, as AcWelroNiaStockTakeCycle rows with TotalItems
-- (rows matching the filter), TotalPages, TotalDocuments (count documents of the cycle) and
-- TotalQuantity (their counted quantity) on every row. Pages count from 1; @PagePerRow below 1
-- gives everything on one page. @IsClosed: 0 all, 1 closed, 2 open. @IsSyncedToGalsaRo: 0 all, 1 synced, 2
-- not synced. The dates bound the cycle's creation, each may be NULL. @SortBy:
-- DocumentDate (the creation), DocumentMID or CreatedOn, each optionally followed by " desc" (default:
-- newest first).
CREATE OR ALTER PROCEDURE WelroNia_GetStockTakeCycleList
    @PageNumber int,
    @PagePerRow int,
    @SearchText nvarchar(200),
    @ConnectionID nvarchar(50),
    @LocationID nvarchar(50),
    @SortBy nvarchar(100),
    @IsClosed int,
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

    SELECT M.*, COUNT(*) OVER () AS TotalItems, (COUNT(*) OVER () + @Rows - 1) / @Rows AS TotalPages,
           (SELECT COUNT(*) FROM AcWelroNiaStockTakeCycleM CM WHERE CM.AcWelroNiaStockTakeCycleID = M.AcWelroNiaStockTakeCycleID) AS TotalDocuments,
           CAST(ISNULL((SELECT SUM(CD.Quantity) FROM AcWelroNiaStockTakeCycleM CM INNER JOIN AcWelroNiaStockTakeCycleD CD ON CD.AcWelroNiaStockTakeCycleMID = CM.AcWelroNiaStockTakeCycleMID
                        WHERE CM.AcWelroNiaStockTakeCycleID = M.AcWelroNiaStockTakeCycleID), 0) AS int) AS TotalQuantity
    FROM AcWelroNiaStockTakeCycle M
    WHERE M.AcWelroNiaConnectionID = @ConnectionID
      AND (ISNULL(@LocationID, N'') = N'' OR M.AcDYMLocationID = @LocationID)
      AND (@StartDate IS NULL OR M.CreatedOn >= CAST(@StartDate AS date))
      AND (@EndDate IS NULL OR M.CreatedOn < DATEADD(day, 1, CAST(@EndDate AS date)))
      AND (ISNULL(@IsClosed, 0) = 0 OR (@IsClosed = 1 AND M.IsClosed = 1) OR (@IsClosed = 2 AND M.IsClosed = 0))
      AND (ISNULL(@IsSyncedToGalsaRo, 0) = 0
           OR (@IsSyncedToGalsaRo = 1 AND M.PostDate IS NOT NULL AND ISNULL(M.PostMID, N'') <> N'')
           OR (@IsSyncedToGalsaRo = 2 AND (M.PostDate IS NULL OR ISNULL(M.PostMID, N'') = N'')))
      AND (M.AcWelroNiaStockTakeCycleID LIKE @Search OR ISNULL(M.PostMID, N'') LIKE @Search
           OR ISNULL(M.Remark, N'') LIKE @Search OR M.AcWelroNiaTerminalID LIKE @Search)
    ORDER BY
        CASE WHEN @Sort = N'documentdate' THEN M.CreatedOn END,
        CASE WHEN @Sort IN (N'', N'documentdate desc') THEN M.CreatedOn END DESC,
        CASE WHEN @Sort = N'documentmid' THEN M.AcWelroNiaStockTakeCycleID END,
        CASE WHEN @Sort = N'documentmid desc' THEN M.AcWelroNiaStockTakeCycleID END DESC,
        CASE WHEN @Sort = N'createdon' THEN M.CreatedOn END,
        CASE WHEN @Sort = N'createdon desc' THEN M.CreatedOn END DESC,
        M.AcWelroNiaStockTakeCycleID
    OFFSET (@Page - 1) * @Rows ROWS FETCH NEXT @Rows ROWS ONLY;
END
