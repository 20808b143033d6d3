-- Fib4Data_Vertrag_EUV: the disability details (VersLV) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_EUV AS
SELECT lv.LV_PoliceRef AS Vertraege, lv.LebenVersId AS LVID, lv.LV_VersPerson AS Versperson, lv.LV_BeitragBis AS BeitragBis,
       lv.LV_Dynamik AS Dynamik, lv.LV_BruttoBeitrag AS BruttoBeitrag, lv.LV_Ueberschuss AS Ueberschuss, lv.LV_Tarifart AS Tarifart,
       lv.LV_BUZ_Lst AS BUZLst, lv.LV_BUZ_Rente AS BUZRente, lv.LV_BUZ_Risiko AS BUZRisiko, lv.LV_BUZ_Gruppe AS BUZGruppe,
       lv.LV_BUZ_Beruf AS BUZBeruf, lv.LV_Rentensteigerung AS Rentensteigerung, COALESCE(v.Risiken, vp.Risiken) AS VPRisiken
FROM VersLV lv
LEFT JOIN Vertraege v ON v.ID = lv.LV_PoliceRef
LEFT JOIN Person vp ON vp.ID = lv.LV_VersPerson
