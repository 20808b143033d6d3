-- WvlBeratung: the consultations of the employees whose follow-up date (Folgetermin) falls between @Von and @Bis;
-- one row per consultation (BID), with its customer, the customer's main person (PID) and the broker's tasks (fGrund).
CREATE PROCEDURE WvlBeratung
    @Mitarbeiter nvarchar(max),   -- the employee IDs, separated by commas
    @Kunde decimal(18,0),         -- one customer only; NULL: all customers of the employees
    @Von datetime,                -- first day of the follow-up dates
    @Bis datetime,                -- last day of the follow-up dates
    @Anwendung nvarchar(50)       -- the calling application
AS
SELECT k.ID AS KundenID, k.Nummer AS KNR, p.ID AS PID, p.Vorname, p.Name, b.ID AS BID,
       b.Folgetermin AS Wiedervorlagedatum, ISNULL(b.AufgabenFDL, 'Folgetermin der Beratung') AS fGrund
FROM BER_Beratung b
JOIN Kunden k ON k.ID = b.Kunde
JOIN Person p ON p.ID = k.Person
WHERE b.Mitarbeiter IN (SELECT CAST(value AS decimal(18,0)) FROM STRING_SPLIT(@Mitarbeiter, ','))
  AND (@Kunde IS NULL OR k.ID = @Kunde)
  AND CAST(b.Folgetermin AS date) BETWEEN @Von AND @Bis
