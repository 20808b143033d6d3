-- WvlVertraege: the contracts of the employees' customers whose follow-up date (Wiedervorlage) falls between @Von and @Bis;
-- one row per contract (VID), with its customer, its policyholder (PID) and the reason (fGrund).
CREATE PROCEDURE WvlVertraege
    @Mitarbeiter nvarchar(max),   -- the employee IDs, separated by commas
    @Kunde decimal(18,0),         -- one customer only; NULL: all customers of the employees
    @Von datetime,                -- first day of the follow-up dates
    @Bis datetime,                -- last day of the follow-up dates
    @Anwendung nvarchar(50)       -- the calling application
AS
SELECT k.ID AS KundenID, k.Nummer AS KNR, p.ID AS PID, p.Vorname, p.Name, v.ID AS VID,
       v.Wiedervorlage AS Wiedervorlagedatum, 'Vertrag ' + ISNULL(v.Antragsnummer, '') AS fGrund
FROM Vertraege v
JOIN Kunden k ON k.ID = v.Kunden
JOIN Person p ON p.ID = v.Person
WHERE k.Mitarbeiter IN (SELECT CAST(value AS decimal(18,0)) FROM STRING_SPLIT(@Mitarbeiter, ','))
  AND (@Kunde IS NULL OR k.ID = @Kunde)
  AND CAST(v.Wiedervorlage AS date) BETWEEN @Von AND @Bis
