-- Fib4Data_Vertrag_KLV: the endowment life details (VersLV) under the names the contract service reads. The funding type
-- text becomes the number of KLVDto.Foerderungsarten; the Riester eligibility is stored as its number (or as the text
-- the pension lines store).
CREATE VIEW Fib4Data_Vertrag_KLV AS
SELECT lv.LV_PoliceRef AS Vertraege, lv.LebenVersId AS LVID, lv.LV_BeguenstigtLeben AS BeguenstigtLeben, lv.LV_BeguenstigtTod AS BeguenstigtTod,
       lv.LV_VersPerson AS VersPerson,
       CASE lv.LV_Foerderungsart WHEN 'BAV' THEN 0 WHEN 'Privaterente' THEN 2 WHEN 'Riester' THEN 3 WHEN 'Rürup' THEN 4 WHEN 'VWL' THEN 5 END AS Foerderungsart,
       lv.LV_BeitragBis AS BeitragBis, lv.LV_RenteBegin AS RenteBegin, lv.LV_UZV AS UZV, lv.LV_BeginnZahlung AS BeginnZahlung,
       lv.LV_Dynamik AS Dynamik, lv.LV_VersSumme AS VersSumme, lv.LV_GesRente AS GesRente, lv.LV_AblaufLst AS AblaufLst,
       lv.LV_RueckKauf AS RueckKauf, lv.LV_RueckKaufDatum AS RueckKaufDatum, lv.LV_Verwendungszweck AS Verwendungszweck,
       lv.LV_BruttoBeitrag AS BruttoBeitrag, lv.LV_TFSumme AS TFSumme,
       CASE lv.LV_RiesterBerecht WHEN 'SELBST' THEN 0 WHEN 'SELBST_PARTNER' THEN 1 WHEN 'UEBER_EHEPARTNER' THEN 2
            ELSE TRY_CAST(lv.LV_RiesterBerecht AS int) END AS RiesterBerecht,
       lv.LV_Beitragsbestimmung AS RiesterBeitragsbetimmung, lv.LV_RiesterAPhase AS RiesterAufbauphase,
       lv.LV_RiesterBeginnZahlg AS RiesterBeginnZahlung, lv.LV_BUZ AS BUZ, lv.LV_BUZ_Rente AS BUZ_Rente, lv.LV_BUZ_Bfrei AS BUZ_Befreiung,
       lv.LV_BUZ_Risiko AS BUZ_Risikozuschlag, lv.LV_BUZ_Beitragsanteil AS BUZ_Beitragsanteil, lv.LV_BUZ_Vers AS BUZ_Risikozeit,
       lv.LV_BUZ_Lst AS BUZ_Leistungszeit, lv.LV_Ueberschuss AS Ueberschuss
FROM VersLV lv
