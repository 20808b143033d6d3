-- Fib4Data_Kunde: the customers as the customer service reads them; Vorname and Nachname are those
-- of the first person, Kundenbetreuer the name of the employee in charge, KBID that employee.
CREATE VIEW Fib4Data_Kunde AS
SELECT k.ID, k.Nummer, k.Name, hp.Vorname, hp.Name AS Nachname, k.Strasse, k.Hausnummer, k.Postleitzahl, k.Ort,
       k.Landeskennzeichen, k.Bemerkung, LTRIM(ISNULL(m.Vorname, '') + ' ' + ISNULL(m.Name, '')) AS Kundenbetreuer,
       k.Typ, k.Status, k.Kennzeichen, k.Alleinauftrag, k.Herkunft, k.SGIgnorieren, k.Mitarbeiter AS KBID
FROM Kunden k
LEFT JOIN Mitarbeiter m ON m.ID = k.Mitarbeiter
OUTER APPLY (SELECT TOP 1 p.Vorname, p.Name FROM Person p WHERE p.Kunden = k.ID ORDER BY p.PersonArt, p.ID) hp;
