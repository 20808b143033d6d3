-- Vertragsanzeige: the contracts as the contract search shows and filters them (VID), by client (MAID), with the numbers
-- and names of customer (KNr), account manager (KBNr), agents (AV1, AV2), client (MNr), company (GNr) and product (PNr),
-- the status valid now and the first insured person (VPName) of a life, health, accident or income protection line;
-- a contract without a commercial flag (GewerbeVertrag) is not commercial.
CREATE VIEW Vertragsanzeige AS
SELECT v.ID AS VID, v.Mandanten AS MAID, m.Nummer AS MNr, m.Name AS Mandant,
       k.Nummer AS KNr, k.Name AS Kunde, kb.Nummer AS KBNr, vn.Name AS VNName, vn.Vorname AS VNVorname,
       av1.Nummer AS AV1, LTRIM(ISNULL(av1.Vorname + ' ', '') + ISNULL(av1.Name, '')) AS [AV1-Name],
       av2.Nummer AS AV2, LTRIM(ISNULL(av2.Vorname + ' ', '') + ISNULL(av2.Name, '')) AS [AV2-Name],
       g.Nummer AS GNr, g.Name AS Gesellschaft, pr.Nummer AS PNr, pr.Langbezeichnung AS Produkt, pr.Sparte,
       v.Antragsnummer, v.Policenummer, v.Antragsdatum, v.Beginndatum, v.Endedatum, v.Zahlweise, v.Beitrag, v.Einheiten,
       v.Wertungssumme AS WS, v.Vermittlerprozente AS Prozent, v.Umstellung, v.Uebertragung, v.SPAbDatum,
       v.VollmachtKorrespondenz, ISNULL(v.GewerbeVertrag, '0') AS GewerbeVertrag, v.Bemerkung, v.Kennzeichen, st.Status, vp.VPName
FROM Vertraege v
LEFT JOIN Mandanten m ON m.ID = v.Mandanten
LEFT JOIN Kunden k ON k.ID = v.Kunden
LEFT JOIN Mitarbeiter kb ON kb.ID = k.Mitarbeiter
LEFT JOIN Person vn ON vn.ID = v.Person
LEFT JOIN Mitarbeiter av1 ON av1.ID = v.Mitarbeiter
LEFT JOIN Mitarbeiter av2 ON av2.ID = v.Mitarbeiter2
LEFT JOIN Gesellschaften g ON g.ID = v.Gesellschaften
LEFT JOIN Produkte pr ON pr.ID = v.Produkte
OUTER APPLY (SELECT TOP 1 s.Status FROM Vertragsstatus s WHERE s.Vertraege = v.ID AND s.Datum <= GETDATE()
             ORDER BY s.Datum DESC, s.ID DESC) st
OUTER APPLY (SELECT TOP 1 LTRIM(RTRIM(ISNULL(pv.Vorname + ' ', '') + pv.Name)) AS VPName
             FROM (SELECT LV_PoliceRef AS VID, LV_VersPerson AS VPID FROM VersLV
                   UNION SELECT KV_PoliceRef, KV_VerspersonID FROM VersKV
                   UNION SELECT UV_PoliceRef, UV_VerspersonID FROM VersUV
                   UNION SELECT IPR_PoliceRef, IPR_Person FROM VersIPR) AS vpid
             JOIN Person pv ON pv.ID = vpid.VPID
             WHERE vpid.VID = v.ID AND vpid.VPID > 0) vp
