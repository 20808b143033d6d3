-- VollerName: first name and name, joined by a blank.
CREATE FUNCTION VollerName(@Vorname nvarchar(100), @Name nvarchar(100))
RETURNS nvarchar(201)
AS
BEGIN
    RETURN LTRIM(RTRIM(ISNULL(@Vorname, '') + ' ' + ISNULL(@Name, '')))
END
