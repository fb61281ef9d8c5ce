CREATE OR ALTER PROCEDURE WelroNia_GetPurchaseOrderList
    @PageNumber int = 1,
    @PagePerRow int = 10,
    @SearchText nvarchar(200) = N'',
    @ConnectionID nvarchar(50) = N'',
    @LocationID nvarchar(50) = NULL,
    @SortBy nvarchar(100) = N'',
    @IsSyncedToGalsaRo int = 0,
    @StartDate datetime = NULL,
    @EndDate datetime = NULL
AS
BEGIN
    -- One page of the purchase order headers (pages count from 1), each row with every column of the
    -- header plus TotalItems (the rows matching the filter) and TotalPages. An empty connection or
    -- location filters nothing; @IsSyncedToGalsaRo 1 keeps the synced documents (PostDate and PostMID
    -- set), 2 the others, 0 all; the dates bound the document date, both days included. @SortBy
    -- ending in ASC lists the oldest first, anything else the newest first.
    SET NOCOUNT ON;

    IF @PageNumber IS NULL OR @PageNumber < 1
        SET @PageNumber = 1;
    IF @PagePerRow IS NULL OR @PagePerRow < 1
        SET @PagePerRow = 1000000;

    SELECT M.*,
           COUNT(*) OVER () AS TotalItems,
           (COUNT(*) OVER () + @PagePerRow - 1) / @PagePerRow AS TotalPages
    FROM AcWelroNiaSupPurchaseOrderM M
    WHERE (ISNULL(@ConnectionID, N'') = N'' OR M.AcWelroNiaConnectionID = @ConnectionID)
      AND (ISNULL(@LocationID, N'') = N'' OR M.AcDYMLocationID = @LocationID)
      AND (@StartDate IS NULL OR M.DocumentDate >= CAST(@StartDate AS date))
      AND (@EndDate IS NULL OR M.DocumentDate < DATEADD(day, 1, CAST(@EndDate AS date)))
      AND (ISNULL(@IsSyncedToGalsaRo, 0) = 0
           OR (@IsSyncedToGalsaRo = 1 AND M.PostDate IS NOT NULL AND ISNULL(M.PostMID, N'') <> N'')
           OR (@IsSyncedToGalsaRo = 2 AND (M.PostDate IS NULL OR ISNULL(M.PostMID, N'') = N'')))
      AND (ISNULL(@SearchText, N'') = N''
         OR M.AcWelroNiaSupPurchaseOrderMID LIKE N'%' + @SearchText + N'%'
         OR M.PostMID LIKE N'%' + @SearchText + N'%'
         OR M.Remark LIKE N'%' + @SearchText + N'%'
         OR M.AcDYMSupplierID LIKE N'%' + @SearchText + N'%')
    ORDER BY CASE WHEN @SortBy LIKE N'%ASC' THEN M.DocumentDate END,
             M.DocumentDate DESC, M.AcWelroNiaSupPurchaseOrderMID DESC
    OFFSET (@PageNumber - 1) * @PagePerRow ROWS FETCH NEXT @PagePerRow ROWS ONLY;
END
