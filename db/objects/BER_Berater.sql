-- BER_Berater: the advisers a signed-in employee (BID) may choose (each employee advises in his own name), one row per
-- client (Mandant) the adviser belongs to today, with the address of his current office (Adresse) as a meeting place.
CREATE VIEW BER_Berater AS
SELECT m.ID AS MID, m.Name, m.Vorname, m.Nummer, mm.Mandant, m.ID AS BID,
       ISNULL(b.Strasse + ' ' + b.Hausnummer + ', ' + b.Postleitzahl + ' ' + b.Ort, '') AS Adresse
FROM Mitarbeiter m
JOIN MitarbeiterMandant mm ON mm.Mitarbeiter = m.ID AND GETDATE() BETWEEN mm.Eintritt AND mm.Austritt
LEFT JOIN Mitarbeiterbuero mb ON mb.Mitarbeiter = m.ID AND GETDATE() BETWEEN mb.Beginn AND mb.Ende
LEFT JOIN Bueros b ON b.ID = mb.Bueros;
