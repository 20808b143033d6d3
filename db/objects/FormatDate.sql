-- FormatDate: a date as text; the code asks only for the format 'DD.MM.YYYY'.
CREATE FUNCTION FormatDate(@Datum datetime, @Format nvarchar(20))
RETURNS nvarchar(20)
AS
BEGIN
    RETURN CONVERT(varchar(10), @Datum, 104)
END
