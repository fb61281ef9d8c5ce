-- Draws the next number of a WelroNia document-number series: the connection's row for the document type and
-- location, else its default row for the document type. Returns Prefix + LastNumber padded to Digits (+ '-' + Suffix).
CREATE OR ALTER PROCEDURE WelroNia_GenerateSysDocNo
    @ConnectionID nvarchar(50),
    @LocationID nvarchar(50) = NULL,
    @DocType nvarchar(50),
    @PostDocumentNo varchar(20) = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ID nvarchar(50), @Number int, @Prefix nvarchar(20), @Digits int, @Suffix nvarchar(20);
    SELECT TOP 1 @ID = AcWelroNiaSysDocNoID
    FROM AcWelroNiaSysDocNo
    WHERE AcWelroNiaConnectionID = @ConnectionID AND DocType = @DocType
      AND (AcLocationID = ISNULL(@LocationID, '') OR IsDefault = 1)
    ORDER BY CASE WHEN AcLocationID = ISNULL(@LocationID, '') THEN 0 ELSE 1 END;
    IF @ID IS NULL
    BEGIN
        SET @PostDocumentNo = NULL;
        RETURN;
    END

    UPDATE AcWelroNiaSysDocNo SET @Number = LastNumber = LastNumber + 1, ConcurrencyStamp = CAST(NEWID() AS nvarchar(36))
    WHERE AcWelroNiaSysDocNoID = @ID;
    SELECT @Prefix = ISNULL(Prefix, ''), @Digits = Digits, @Suffix = ISNULL(Suffix, '') FROM AcWelroNiaSysDocNo WHERE AcWelroNiaSysDocNoID = @ID;
    SET @PostDocumentNo = @Prefix + RIGHT(REPLICATE('0', @Digits) + CAST(@Number AS varchar(10)), @Digits)
        + CASE WHEN @Suffix <> '' THEN '-' + @Suffix ELSE '' END;
END
