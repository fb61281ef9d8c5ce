-- One page of the change log of a document line (AcWelroNiaDetailsAuditLogs), newest first unless @SortBy names a
-- column (CreatedOn, AuditLogType, OldQuantity, NewQuantity; add ' ASC' or ' DESC'). @SearchText matches the log
-- type, the remark or the author. Every row carries TotalItems and TotalPages. Pages count from 1.
CREATE OR ALTER PROCEDURE WelroNia_GetWelroNiaDetailsLogList
    @DocumentDID nvarchar(50),
    @DetailsType nvarchar(50),
    @PageNumber int = 1,
    @PagePerRow int = 10,
    @SearchText nvarchar(200) = '',
    @SortBy nvarchar(100) = ''
AS
BEGIN
    SET NOCOUNT ON;
    IF @PageNumber IS NULL OR @PageNumber < 1 SET @PageNumber = 1;
    DECLARE @Search nvarchar(210) = '%' + ISNULL(@SearchText, '') + '%';
    DECLARE @Total int = (SELECT COUNT(*) FROM AcWelroNiaDetailsAuditLogs
                          WHERE AcWelroNiaDID = @DocumentDID AND DetailsType = @DetailsType
                            AND (AuditLogType LIKE @Search OR ISNULL(Remark, '') LIKE @Search OR ISNULL(CreatedBy, '') LIKE @Search));
    IF @PagePerRow IS NULL OR @PagePerRow < 1 SET @PagePerRow = CASE WHEN @Total > 0 THEN @Total ELSE 1 END;
    DECLARE @Column nvarchar(100) = LTRIM(RTRIM(REPLACE(REPLACE(UPPER(ISNULL(@SortBy, '')), ' DESC', ''), ' ASC', '')));
    DECLARE @Descending bit = CASE WHEN UPPER(ISNULL(@SortBy, '')) LIKE '% ASC' THEN 0 WHEN @Column = '' THEN 1
                                   WHEN UPPER(@SortBy) LIKE '% DESC' THEN 1 ELSE 0 END;

    SELECT AcWelroNiaDetailsAuditLogID, AcWelroNiaDID, DetailsType, AuditLogType, OldQuantity, NewQuantity, Remark, CreatedBy, CreatedOn,
           ModifiedBy, ModifiedOn, DeletedBy, DeletedOn, ConcurrencyStamp, @Total AS TotalItems,
           (@Total + @PagePerRow - 1) / @PagePerRow AS TotalPages
    FROM AcWelroNiaDetailsAuditLogs
    WHERE AcWelroNiaDID = @DocumentDID AND DetailsType = @DetailsType
      AND (AuditLogType LIKE @Search OR ISNULL(Remark, '') LIKE @Search OR ISNULL(CreatedBy, '') LIKE @Search)
    ORDER BY
        CASE WHEN @Descending = 0 AND @Column = 'AUDITLOGTYPE' THEN AuditLogType END ASC,
        CASE WHEN @Descending = 1 AND @Column = 'AUDITLOGTYPE' THEN AuditLogType END DESC,
        CASE WHEN @Descending = 0 AND @Column = 'OLDQUANTITY' THEN OldQuantity END ASC,
        CASE WHEN @Descending = 1 AND @Column = 'OLDQUANTITY' THEN OldQuantity END DESC,
        CASE WHEN @Descending = 0 AND @Column = 'NEWQUANTITY' THEN NewQuantity END ASC,
        CASE WHEN @Descending = 1 AND @Column = 'NEWQUANTITY' THEN NewQuantity END DESC,
        CASE WHEN @Descending = 0 THEN CreatedOn END ASC,
        CASE WHEN @Descending = 1 THEN CreatedOn END DESC
    OFFSET (@PageNumber - 1) * @PagePerRow ROWS FETCH NEXT @PagePerRow ROWS ONLY;
END
