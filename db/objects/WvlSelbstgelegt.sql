-- WvlSelbstgelegt: the follow-up dates that the employees set themselves on a customer contact (Wiedervorlage) and that
-- fall between @Von and @Bis; one row per contact (KBID), with the customer, its main person (PID) and the reason (fGrund).
CREATE PROCEDURE WvlSelbstgelegt
    @Mitarbeiter nvarchar(max),   -- the employee IDs, separated by commas
    @Kunde decimal(18,0),         -- one customer only; NULL: all customers of the employees
    @Von datetime,                -- first day of the follow-up dates
    @Bis datetime,                -- last day of the follow-up dates
    @Anwendung nvarchar(50)       -- the calling application
AS
SELECT k.ID AS KundenID, k.Nummer AS KNR, p.ID AS PID, p.Vorname, p.Name, kb.ID AS KBID,
       kb.Wiedervorlage AS Wiedervorlagedatum, kb.Grund AS fGrund
FROM Kundenbesuche kb
JOIN Kunden k ON k.ID = kb.Kunden
JOIN Person p ON p.ID = k.Person
WHERE kb.Mitarbeiter IN (SELECT CAST(value AS decimal(18,0)) FROM STRING_SPLIT(@Mitarbeiter, ','))
  AND (@Kunde IS NULL OR k.ID = @Kunde)
  AND CAST(kb.Wiedervorlage AS date) BETWEEN @Von AND @Bis
