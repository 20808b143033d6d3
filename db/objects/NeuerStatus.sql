-- NeuerStatus: gives a contract (@VID) the status @NeuerStatus from @GueltigAb on; the status valid that day ends the day before.
CREATE PROCEDURE NeuerStatus
    @VID decimal(18,0),
    @NeuerStatus nvarchar(50),
    @GueltigAb datetime
AS
BEGIN
    UPDATE Vertragsstatus SET Gueltigbis = DATEADD(DAY, -1, @GueltigAb) WHERE Vertraege = @VID AND @GueltigAb BETWEEN Datum AND Gueltigbis;
    INSERT INTO Vertragsstatus (Vertraege, Status, Datum, Gueltigbis) VALUES (@VID, @NeuerStatus, @GueltigAb, '31.12.9999');
END
