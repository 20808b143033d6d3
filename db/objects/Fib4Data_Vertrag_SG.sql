-- Fib4Data_Vertrag_SG: the SG details (VersLV) under the names the contract service reads, with the second insured life.
CREATE VIEW Fib4Data_Vertrag_SG AS
SELECT lv.LV_PoliceRef AS VID, lv.LebenVersId AS LVID, lv.LV_VersPerson AS VP1, lv.LV_BeguenstigtLeben AS BeguenstigtLeben,
       lv.LV_BeguenstigtTod AS BeguenstigtTod, lv.LV_BeitragBis AS BeitragBis, lv.LV_Dynamik AS Dynamik, lv.LV_GarRente AS GarRente,
       lv.LV_TFVerlauf AS TFVerlauf, lv.LV_RLV_AnzahlKinder AS AnzahlKinder, lv.LV_VerbLeben AS VerbLeben,
       lv.LV_RentenDynamik AS RentenDynamik, lv.LV_VersSumme AS VersSumme, lv.LV_BruttoBeitrag AS BruttoBeitrag, lv.LV_BUZ AS BUZ,
       lv.LV_Ueberschuss AS Ueberschuss, lv.LV_UZV AS UZV, lv.LV_Person2 AS VN2, lv.LV_VersPerson2 AS VP2,
       lv.LV_BeguenstigtTod2 AS BeguenstigtTod2, lv.LV_Risiken AS VP2Risiken, COALESCE(v.Risiken, vp.Risiken) AS VP1Risiken,
       lv.LV_BUZ_Berechnungsvorgabe AS BUZ_Berechnungsvorgabe, lv.LV_UZV_Summe AS UZV_Summe, lv.LV_BUZ_Ueberschuss AS BUZ_Ueberschuss,
       lv.LV_BUZ_Rentensteigerung AS BUZ_Rentensteigerung, lv.LV_BUZ_Beitragsanteil AS BUZ_Beitragsanteil,
       lv.LV_BUZ_Vers AS BUZ_Risikozeit, lv.LV_BUZ_Lst AS BUZ_Leistungszeit, lv.LV_BUZ_Risiko AS BUZ_Risikozuschlag,
       lv.LV_BUZ_Beruf AS BUZ_Beruf, lv.LV_BUZ_Gruppe AS BUZ_Gruppe, lv.LV_BUZ_DynHV AS BUZ_DynHv, lv.LV_BUZ_Rente AS BUZ_Rente
FROM VersLV lv
LEFT JOIN Vertraege v ON v.ID = lv.LV_PoliceRef
LEFT JOIN Person vp ON vp.ID = lv.LV_VersPerson
