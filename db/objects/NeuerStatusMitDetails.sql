-- NeuerStatusMitDetails: gives a contract (@VID) the status @NeuerStatus from @Datum on, with a remark and the amounts
-- the contract had before the change; the status valid at @Datum ends there.
CREATE PROCEDURE NeuerStatusMitDetails
    @VID decimal(18,0),
    @NeuerStatus nvarchar(50),
    @Datum datetime,
    @Bemerkung nvarchar(max),
    @AlteEinheiten decimal(18,2),
    @AlterBeitrag money,
    @AlteWertungssumme money,
    @Username nvarchar(128)
AS
BEGIN
    UPDATE Vertragsstatus SET Gueltigbis = @Datum WHERE Vertraege = @VID AND @Datum BETWEEN Datum AND Gueltigbis;
    INSERT INTO Vertragsstatus (Vertraege, Status, Datum, Gueltigbis, Bemerkung, Einheiten, Beitrag, Wertungssumme, Updatedatum, Username)
    VALUES (@VID, @NeuerStatus, @Datum, '99991231', @Bemerkung, @AlteEinheiten, @AlterBeitrag, @AlteWertungssumme, GETDATE(), @Username);
END
