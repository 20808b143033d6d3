-- Fib4Data_Vertrag_GUV: the group accident details (VersGUV) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_GUV AS
SELECT Vertraege AS VID, ID AS GUVID, GUV_RueckGew AS RueckGew, GUV_BasisInv AS BasisInv, GUV_VollInv AS VollInv,
       GUV_Progression AS Progression, GUV_Todesfall AS Todesfall, GUV_Uebergang AS Uebergang, GUV_KosmOp AS KosmOp,
       GUV_SofortLst AS SofortLst, GUV_Bergung AS Bergung, GUV_Kur AS Kur, GUV_KHTG AS KHTG, GUV_Genesung AS Genesung,
       GUV_KTG AS KTG, GUV_KTG_Karenz AS KTGKarenz, GUV_Rente AS Rente, GUV_Erhebliche_Gebrechen AS ErheblicheGebrechen,
       GUV_Rooming_Leistung AS RoomingLeistung, GUV_Haushaltshilfegeld AS Haushaltshilfegeld, GUV_BeguenstigtID AS BeguenstigtID,
       GUV_VerspersonID AS VerspersonID, GUV_Insekt AS Insekt, GUV_Kraft AS Kraft, GUV_Gefahrengruppe AS Gefahrengruppe,
       GUV_Dynamik AS Dynamik, GUV_Beruf AS Beruf, GUV_VorvertragGekuendigtDurch AS VorvertragGekuendigtDurch
FROM VersGUV
