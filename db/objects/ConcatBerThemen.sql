-- ConcatBerThemen: the occasions of the meetings of a consultation, joined by commas.
CREATE FUNCTION ConcatBerThemen(@Beratung int)
RETURNS nvarchar(max)
AS
BEGIN
    RETURN (SELECT STRING_AGG(Anlass, ', ') FROM BER_Termin WHERE Beratung = @Beratung)
END
