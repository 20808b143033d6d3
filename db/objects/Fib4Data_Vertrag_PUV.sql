-- Fib4Data_Vertrag_PUV: the private accident details (VersUV) under the names the contract service reads; the key is
-- read as bigint (PUVID), the policyholder (VersNehmerID) comes from the contract.
CREATE VIEW Fib4Data_Vertrag_PUV AS
SELECT uv.UV_PoliceRef AS PoliceRef, CAST(uv.ID AS bigint) AS PUVID, uv.UV_KTG AS KTG, uv.UV_Genesung AS Genesung,
       uv.UV_RueckGew AS RueckGew, uv.UV_BasisInv AS BasisInv, uv.UV_Progression AS Progression, uv.UV_Todesfall AS Todesfall,
       uv.UV_Uebergang AS Uebergang, uv.UV_KosmOp AS KosmOp, uv.UV_SofortLst AS SofortLst, uv.UV_Bergung AS Bergung,
       uv.UV_Kur AS Kur, uv.UV_KHTG AS KHTG, uv.UV_KTG_Karenz AS KTGKarenz, uv.UV_Rente AS Rente,
       uv.UV_Berechnungsvorgabe AS Berechnungsvorgabe, uv.UV_Erhebliche_Gebrechen AS ErheblicheGebrechen,
       uv.UV_Rooming_Leistung AS RoomingLeistung, uv.UV_Haushaltshilfegeld AS Haushaltshilfegeld,
       uv.UV_BeguenstigtID AS BeguenstigtID, v.Person AS VersNehmerID, uv.UV_LastUpdate AS LastUpdate, uv.UV_Insekt AS Insekt,
       uv.UV_Kraft AS Kraft, uv.UV_Gefahrengruppe AS Gefahrengruppe, uv.UV_VerspersonID AS VerspersonID, uv.UV_Dynamik AS Dynamik,
       uv.UV_Beruf AS Beruf, uv.UV_VorvertragGekuendigtDurch AS VorvertragGekuendigtDurch
FROM VersUV AS uv
LEFT JOIN Vertraege AS v ON v.ID = uv.UV_PoliceRef
