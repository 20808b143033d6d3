-- Fib4Data_Vertrag_FRV: the fund-linked pension details (VersLV) under the names the contract service reads; the funding
-- type and the Riester eligibility become the numbers of their enums, as in Fib4Data_Vertrag_RV.
CREATE VIEW Fib4Data_Vertrag_FRV AS
SELECT lv.LV_PoliceRef AS VID, lv.LebenVersId AS LVID, lv.LV_BeguenstigtLeben AS BeguenstigtLeben, lv.LV_BeguenstigtTod AS BeguenstigtTod,
       lv.LV_VersPerson AS VP,
       CASE lv.LV_Foerderungsart WHEN 'BAV' THEN 0 WHEN 'Privaterente' THEN 1 WHEN 'Riester' THEN 2 WHEN 'Rürup' THEN 3 WHEN 'VWL' THEN 4 END AS Foerderungsart,
       lv.LV_BeitragBis AS BeitragBis, lv.LV_RenteBegin AS RenteBegin, lv.LV_BeginnZahlung AS BeginnZahlung, lv.LV_Dynamik AS Dynamik,
       lv.LV_Anlagekonzept AS Anlagekonzept, lv.LV_Rendite AS Rendite, lv.LV_TodAnsparphase AS TodAnsparphase,
       lv.LV_Rentensteigerung AS Rentensteigerung, lv.LV_TodRentenbezug AS TodRentenbezug, lv.LV_Rentengarantiezeit AS Rentengarantiezeit,
       lv.LV_RentenDynamik AS RentenDynamik, lv.LV_Rentenbezugsmodell AS Rentenbezugsmodell, lv.LV_GarRente AS GarRente,
       lv.LV_VersSumme AS VersSumme, lv.LV_GesRente AS GesRente, lv.LV_AblaufLst AS AblaufLst, lv.LV_RueckKauf AS RueckKauf,
       lv.LV_RueckKaufDatum AS RueckKaufDatum, lv.LV_Witwenrente AS Witwenrente, lv.LV_Verwendungszweck AS Verwendungszweck,
       lv.LV_BUZ AS BUZ, COALESCE(v.Risiken, vp.Risiken) AS VPRisiken,
       CASE lv.LV_RiesterBerecht WHEN 'SELBST' THEN 0 WHEN 'SELBST_PARTNER' THEN 1 WHEN 'UEBER_EHEPARTNER' THEN 2 END AS RiesterBerecht,
       lv.LV_Beitragsbestimmung AS RiesterBeitragsbetimmung,
       lv.LV_BUZ_Berechnungsvorgabe AS BUZ_Berechnungsvorgabe, lv.LV_BUZ_Ueberschuss AS BUZ_Ueberschuss,
       lv.LV_BUZ_Rentensteigerung AS BUZ_Rentensteigerung, lv.LV_BUZ_Beitragsanteil AS BUZ_Beitragsanteil,
       lv.LV_BUZ_BF_Vers AS BUZ_Risikozeit, lv.LV_BUZ_BF_Lst AS BUZ_Leistungszeit, lv.LV_BUZ_Risiko AS BUZ_Risikozuschlag,
       lv.LV_BUZ_Beruf AS BUZ_Beruf, lv.LV_BUZ_Gruppe AS BUZ_Gruppe, lv.LV_BUZ_DynHV AS BUZ_DynHv, lv.LV_BUZ_Rente AS BUZ_Rente
FROM VersLV lv
LEFT JOIN Vertraege v ON v.ID = lv.LV_PoliceRef
LEFT JOIN Person vp ON vp.ID = lv.LV_VersPerson
