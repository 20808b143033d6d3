-- Fib4Data_Vertrag: the contracts with the names of their policyholder (VN), customer's account manager (Kundenbetreuer),
-- product and line of business (Sparte, Spartengruppe), client, company and agents (AV1, AV2), and the status valid now.
CREATE VIEW Fib4Data_Vertrag AS
SELECT v.ID, v.Antragsnummer, v.Policenummer, v.Beginndatum, v.Zahlweise, v.Beitrag,
       LTRIM(ISNULL(vn.Vorname + ' ', '') + ISNULL(vn.Name, '')) AS VN, v.Person AS VNID, vn.Kunden AS VN_KID,
       LTRIM(ISNULL(kb.Vorname + ' ', '') + ISNULL(kb.Name, '')) AS Kundenbetreuer, k.Mitarbeiter AS KBID,
       pr.Langbezeichnung AS Produkt, v.Produkte AS ProduktID, pr.Sparte,
       m.Name AS Mandant, v.Mandanten AS MandantID,
       g.Name AS Gesellschaft, v.Gesellschaften AS GesellschaftsId, g.Kurzbezeichnung AS GesKurz,
       v.Antragsdatum, LTRIM(ISNULL(av1.Vorname + ' ', '') + ISNULL(av1.Name, '')) AS AV1, v.Mitarbeiter AS AV1ID,
       LTRIM(ISNULL(av2.Vorname + ' ', '') + ISNULL(av2.Name, '')) AS AV2, v.Mitarbeiter2 AS AV2ID,
       v.Provisionsbeitrag, v.GemeinsamVermittelt, v.VollmachtKorrespondenz, v.Einheiten, v.Endedatum, v.Wertungssumme,
       v.Wiedervorlage, v.Umstellung, v.Tarif, v.Vollmacht, v.Agenturnummer, v.Vermittlerprozente, v.SPAbDatum,
       v.Kunden AS VertraegeKID, st.Status AS Vertragsstatus,
       vn.Name AS VNNachname, vn.Vorname AS VNVorname, m.Nummer AS MandantNr, g.Nummer AS GesNr, sp.Gruppe AS Spartengruppe, v.Updatedatum,
       v.GewerbeVertrag, v.Bemerkung
FROM Vertraege v
LEFT JOIN Person vn ON vn.ID = v.Person
LEFT JOIN Kunden k ON k.ID = v.Kunden
LEFT JOIN Mitarbeiter kb ON kb.ID = k.Mitarbeiter
LEFT JOIN Produkte pr ON pr.ID = v.Produkte
LEFT JOIN Sparten sp ON sp.Nummer = pr.Sparte
LEFT JOIN Mandanten m ON m.ID = v.Mandanten
LEFT JOIN Gesellschaften g ON g.ID = v.Gesellschaften
LEFT JOIN Mitarbeiter av1 ON av1.ID = v.Mitarbeiter
LEFT JOIN Mitarbeiter av2 ON av2.ID = v.Mitarbeiter2
OUTER APPLY (SELECT TOP 1 s.Status FROM Vertragsstatus s WHERE s.Vertraege = v.ID AND s.Datum <= GETDATE()
             ORDER BY s.Datum DESC, s.ID DESC) st
