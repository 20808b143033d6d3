-- Fib4Data_Mitarbeiter: the employees as MitarbeiterService reads them (Name as Nachname, Ansprechkenner as Geschlecht).
CREATE VIEW Fib4Data_Mitarbeiter AS
SELECT ID, Nummer, Name AS Nachname, Vorname, Zusatz, Titel, Ansprechkenner AS Geschlecht, Geburtsdatum, Geburtsort, Beruf,
       Bemerkung, Strasse, Hausnummer, Postleitzahl, Ort, Landeskennzeichen, TaetigSeit, Status, DATEV, HP_VermSchaden, VermSchadenBeitrag
FROM Mitarbeiter;
