-- BER_Vertraege: the contract proposals of the customers: contracts whose status valid today is 'Vorschlag' or 'Berechnung',
-- with the line of business, the policyholder (VP) and the company.
CREATE VIEW BER_Vertraege AS
SELECT v.ID AS VID, v.Kunden, p.Sparte, LTRIM(RTRIM(ISNULL(vp.Vorname, '') + ' ' + ISNULL(vp.Name, ''))) AS VP, g.Kurzbezeichnung AS Gesellschaft,
       v.Beitrag, v.Zahlweise, v.Beginndatum, v.Endedatum
FROM Vertraege v
JOIN Vertragsstatus s ON s.Vertraege = v.ID AND GETDATE() BETWEEN s.Datum AND s.Gueltigbis AND s.Status IN ('Vorschlag', 'Berechnung')
LEFT JOIN Produkte p ON p.ID = v.Produkte
LEFT JOIN Gesellschaften g ON g.ID = p.Gesellschaften
LEFT JOIN Person vp ON vp.ID = v.Person;
