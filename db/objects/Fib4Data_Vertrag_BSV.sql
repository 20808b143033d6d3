-- Fib4Data_Vertrag_BSV: the building-savings details (VermAnlagen) with their term (VersAnlagen) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_BSV AS
SELECT va.VA_VPRef AS VID, va.VA_SparZiel AS SparZiel, va.VA_Baupraemie AS Baupraemie, va.VA_VWL AS VWL, va.VA_Zinssatz AS Zinssatz,
       va.VA_MinSparLeistung AS MinSparLeistung, va.VA_AktWert AS AktWert, va.VA_Zuteilung AS Zuteilung, va.VA_KostenKonto AS KostenKonto,
       va.VA_Verwendungszweck AS Verwendungszweck, va.VA_Darlehnzins AS Darlehnzins, va.VA_AktWertper AS AktWertper,
       va.VA_KostenAbschl AS KostenAbschl, va.VA_KostenSonst AS KostenSonst, a.Fristigkeit
FROM VermAnlagen va
LEFT JOIN VersAnlagen a ON a.Vertraege = va.VA_VPRef
