-- Fib4Data_Vertrag_GFV: the fund-linked disability details (VersLV) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_GFV AS
SELECT lv.LV_PoliceRef AS PoliceRef, lv.LebenVersId AS LVID, lv.LV_VersPerson AS VP, lv.LV_BeitragBis AS BeitragBis,
       lv.LV_Dynamik AS Dynamik, lv.LV_BruttoBeitrag AS BruttoBeitrag, lv.LV_Ueberschuss AS Ueberschuss, lv.LV_BUZ_Lst AS BUZLst,
       lv.LV_BUZ_Rente AS BUZRente, lv.LV_BUZ_Risiko AS BUZRisiko, lv.LV_BUZ_Gruppe AS BUZGruppe, lv.LV_BUZ_Beruf AS BUZBeruf,
       lv.LV_Rentensteigerung AS Rentensteigerung, COALESCE(v.Risiken, vp.Risiken) AS VPRisiken, lv.LV_Rendite AS Rendite,
       lv.LV_FondsTyp AS FondsTyp, lv.LV_Investmentguthaben AS Investmentguthaben,
       lv.LV_InvestmentguthabenVom AS InvestmentguthabenVom, lv.LV_Anlagekonzept AS Anlagekonzept
FROM VersLV lv
LEFT JOIN Vertraege v ON v.ID = lv.LV_PoliceRef
LEFT JOIN Person vp ON vp.ID = lv.LV_VersPerson
