-- Fib4Data_Vertrag_RLV: the term life details (VersLV) under the names the contract service reads, with the second
-- insured life (VN2, VP2, VP2Risiken, BeguenstigtTod2); VPRisiken is the contract's risk profile, else the insured person's.
CREATE VIEW Fib4Data_Vertrag_RLV AS
SELECT lv.LV_PoliceRef AS Vertraege, lv.LebenVersId AS LVID, lv.LV_RLV_AnzahlKinder AS AnzahlKinder, lv.LV_Ueberschuss AS Ueberschuss,
       lv.LV_TFVerlauf AS TFVerlauf, lv.LV_GarRente AS GarRente, lv.LV_RentenDynamik AS RentenDynamik, lv.LV_VersSumme AS VersSumme,
       lv.LV_BruttoBeitrag AS BruttoBeitrag, lv.LV_BeguenstigtLeben AS BeguenstigtLeben, lv.LV_BeguenstigtTod AS BeguenstigtTod,
       lv.LV_VersPerson AS VP, lv.LV_Foerderungsart AS Foerderungsart, lv.LV_BeitragBis AS BeitragBis, lv.LV_RenteBegin AS RenteBegin,
       lv.LV_BeginnZahlung AS BeginnZahlung, lv.LV_Dynamik AS Dynamik, lv.LV_Rendite AS Rendite, lv.LV_GesRente AS GesRente,
       lv.LV_AblaufLst AS AblaufLst, lv.LV_RueckKauf AS RueckKauf, lv.LV_RueckKaufDatum AS RueckKaufDatum,
       lv.LV_Verwendungszweck AS Verwendungszweck, lv.LV_BUZ AS BUZ, lv.LV_TFSumme AS TFSumme, lv.LV_FondsTyp AS FondsTyp,
       lv.LV_FondsName AS FondsName, lv.LV_BUZ_Berechnungsvorgabe AS BUZ_Berechnungsvorgabe, lv.LV_BUZ_Ueberschuss AS BUZ_Ueberschuss,
       lv.LV_BUZ_Rentensteigerung AS BUZ_Rentensteigerung, lv.LV_BUZ_Beitragsanteil AS BUZ_Beitragsanteil,
       lv.LV_BUZ_Vers AS BUZ_Risikozeit, lv.LV_BUZ_Lst AS BUZ_Leistungszeit, lv.LV_BUZ_Risiko AS BUZ_Risikozuschlag,
       lv.LV_BUZ_BF_Vers AS BUZ_BF_Vers, lv.LV_BUZ_Beruf AS BUZ_Beruf, lv.LV_BUZ_Gruppe AS BUZ_Gruppe,
       COALESCE(v.Risiken, vp.Risiken) AS VPRisiken, lv.LV_Person2 AS VN2, lv.LV_VersPerson2 AS VP2, lv.LV_Risiken AS VP2Risiken,
       lv.LV_BeguenstigtTod2 AS BeguenstigtTod2, lv.LV_VerbLeben AS VerbLeben, lv.LV_VerssummeDD AS VerssummeDD,
       lv.LV_BUZ_Rente AS BUZ_Rente, lv.LV_BUZ_DynHV AS BUZ_DynHv
FROM VersLV lv
LEFT JOIN Vertraege v ON v.ID = lv.LV_PoliceRef
LEFT JOIN Person vp ON vp.ID = lv.LV_VersPerson
