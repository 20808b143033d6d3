-- WvlGespraechsprotokoll: the meetings of a consultation that the employees keep the conversation protocol of (Berater)
-- and that fall between @Von and @Bis; one row per meeting (GID), with the customer, its main person (PID) and the occasion (fGrund).
CREATE PROCEDURE WvlGespraechsprotokoll
    @Mitarbeiter nvarchar(max),   -- the employee IDs, separated by commas
    @Kunde decimal(18,0),         -- one customer only; NULL: all customers of the employees
    @Von datetime,                -- first day of the follow-up dates
    @Bis datetime,                -- last day of the follow-up dates
    @Anwendung nvarchar(50)       -- the calling application
AS
SELECT k.ID AS KundenID, k.Nummer AS KNR, p.ID AS PID, p.Vorname, p.Name, t.ID AS GID,
       t.Zeit AS Wiedervorlagedatum, ISNULL(t.Anlass, 'Gesprächsprotokoll') AS fGrund
FROM BER_Termin t
JOIN BER_Beratung b ON b.ID = t.Beratung
JOIN Kunden k ON k.ID = b.Kunde
JOIN Person p ON p.ID = k.Person
WHERE t.Berater IN (SELECT CAST(value AS decimal(18,0)) FROM STRING_SPLIT(@Mitarbeiter, ','))
  AND (@Kunde IS NULL OR k.ID = @Kunde)
  AND CAST(t.Zeit AS date) BETWEEN @Von AND @Bis
