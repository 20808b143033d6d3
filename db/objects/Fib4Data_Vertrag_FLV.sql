-- Fib4Data_Vertrag_FLV: the fund-linked life details (VersLV) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_FLV AS
SELECT lv.LV_PoliceRef AS PoliceRef, lv.LebenVersId AS LVID, lv.LV_VersPerson AS Versperson, lv.LV_Foerderungsart AS Foerderungsart,
       lv.LV_TFSumme AS TFSumme, lv.LV_RenteBegin AS RenteBegin, lv.LV_Dynamik AS Dynamik, lv.LV_GesRente AS GesRente,
       lv.LV_AblaufLst AS AblaufLst, lv.LV_RueckKauf AS RueckKauf, lv.LV_BUZ AS BUZ, lv.LV_BeitragBis AS BeitragBis,
       lv.LV_FondsTyp AS FondsTyp, lv.LV_RueckKaufDatum AS RueckKaufDatum, lv.LV_BeginnZahlung AS BeginnZahlung,
       lv.LV_Rendite AS Rendite, lv.LV_FondsName AS FondsName, lv.LV_UZV AS UZV, lv.LV_Verwendungszweck AS Verwendungszweck,
       lv.LV_BUZ_Rente AS BUZ_Rente, lv.LV_BUZ_Bfrei AS BUZ_Beitragsbefreiung, lv.LV_BUZ_Risiko AS BUZ_Risikozuschlag,
       lv.LV_BUZ_Beitragsanteil AS BUZ_Beitragsanteil, lv.LV_BUZ_Vers AS BUZ_Risikozeit, lv.LV_BUZ_Lst AS BUZ_Leistungszeit
FROM VersLV lv
