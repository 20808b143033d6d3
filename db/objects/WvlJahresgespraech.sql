-- WvlJahresgespraech: the annual reviews that are due: for each customer of the employees, its last contact of the
-- Art 'Jahresgespräch' (KBID) plus one year, when that falls between @Von and @Bis.
CREATE PROCEDURE WvlJahresgespraech
    @Mitarbeiter nvarchar(max),   -- the employee IDs, separated by commas
    @Kunde decimal(18,0),         -- one customer only; NULL: all customers of the employees
    @Von datetime,                -- first day of the follow-up dates
    @Bis datetime,                -- last day of the follow-up dates
    @Anwendung nvarchar(50)       -- the calling application
AS
SELECT k.ID AS KundenID, k.Nummer AS KNR, p.ID AS PID, p.Vorname, p.Name, kb.ID AS KBID,
       DATEADD(YEAR, 1, kb.Zeit) AS Wiedervorlagedatum, 'Jahresgespräch' AS fGrund
FROM Kundenbesuche kb
JOIN Kunden k ON k.ID = kb.Kunden
JOIN Person p ON p.ID = k.Person
WHERE k.Mitarbeiter IN (SELECT CAST(value AS decimal(18,0)) FROM STRING_SPLIT(@Mitarbeiter, ','))
  AND (@Kunde IS NULL OR k.ID = @Kunde)
  AND kb.Art = 'Jahresgespräch'
  AND kb.Zeit = (SELECT MAX(j.Zeit) FROM Kundenbesuche j WHERE j.Kunden = kb.Kunden AND j.Art = 'Jahresgespräch')
  AND CAST(DATEADD(YEAR, 1, kb.Zeit) AS date) BETWEEN @Von AND @Bis
