-- Fib4Data_Vertrag_BV: the BV details (VersLV) under the names the contract service reads; VP is the insured person's name.
CREATE VIEW Fib4Data_Vertrag_BV AS
SELECT lv.LV_PoliceRef AS Vertraege, lv.LebenVersId AS LVID, lv.LV_Tarifart AS Tarifart, lv.LV_BeitragBis AS BeitragBis,
       lv.LV_BUZ_Lst AS BUZLst, lv.LV_Dynamik AS Dynamik, lv.LV_BruttoBeitrag AS BruttoBeitrag, lv.LV_Ueberschuss AS Ueberschuss,
       lv.LV_Rentensteigerung AS Rentensteigerung, lv.LV_BUZ_Rente AS BUZRente, lv.LV_BUZ_Beruf AS BUZBeruf,
       lv.LV_BUZ_Gruppe AS BUZGruppe, lv.LV_BUZ_Risiko AS BUZRisiko,
       LTRIM(ISNULL(vp.Vorname + ' ', '') + ISNULL(vp.Name, '')) AS VP, lv.LV_VersPerson AS VPID,
       COALESCE(v.Risiken, vp.Risiken) AS VPRisiken
FROM VersLV lv
LEFT JOIN Vertraege v ON v.ID = lv.LV_PoliceRef
LEFT JOIN Person vp ON vp.ID = lv.LV_VersPerson
