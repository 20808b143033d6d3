-- Fib4Data_Vertrag_UR: the accident insurance details of line UR (VersUV) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_UR AS
SELECT UV_PoliceRef AS PoliceRef, ID AS UVID, UV_BeguenstigtID AS BeguenstigtId, UV_VerspersonID AS VP, UV_Progression AS Progression, UV_Dynamik AS Dynamik,
       UV_KTG_Karenz AS KTGKarenz, UV_KosmOp AS KosmOp, UV_Bergung AS Bergung, UV_KHTG AS KHTG, UV_Genesung AS Genesung, UV_BasisInv AS BasisInv,
       UV_Todesfall AS Todesfall, UV_KTG AS KTG, UV_Uebergang AS Uebergang, UV_SofortLst AS SofortLst, UV_Kur AS Kur, UV_Rente AS Rente,
       UV_Gefahrengruppe AS Gefahrengruppe, UV_VorvertragGekuendigtDurch AS VorvertragGekuendigtDurch
FROM VersUV
