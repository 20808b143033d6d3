-- ClearChars5: a policy number without its five separator characters (blank, -, /, . and _), for comparing numbers.
CREATE FUNCTION ClearChars5(@Text nvarchar(100))
RETURNS nvarchar(100)
AS
BEGIN
    RETURN REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(@Text, ' ', ''), '-', ''), '/', ''), '.', ''), '_', '')
END
