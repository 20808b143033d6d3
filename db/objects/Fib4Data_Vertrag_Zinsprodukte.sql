-- Fib4Data_Vertrag_Zinsprodukte: the savings details (VermAnlagen) with their term (VersAnlagen) under the names the contract
-- service reads; the four yes/no columns come as numbers, which the reader maps 1/0 to true/false.
CREATE VIEW Fib4Data_Vertrag_Zinsprodukte AS
SELECT va.VA_VPRef AS Vertraege, va.VermAnlageID, va.VA_Riester AS Riester, va.VA_Anlageart AS Anlageart, va.VA_VWL AS VWL,
       va.VA_Spardauer AS Spardauer, va.VA_AktWert AS AktWert, va.VA_Zinssatz AS Zinssatz, va.VA_SparZiel AS SparZiel,
       va.VA_SparWunsch AS SparWunsch, va.VA_BonusHoehe AS BonusHoehe, va.VA_BonusHoeheProz AS BonusHoeheProz,
       va.VA_KostenKonto AS KostenKonto, va.VA_Verwendungszweck AS Verwendungszweck, a.Fristigkeit,
       CAST(va.VA_Zinsfest AS int) AS Zinsfest, CAST(va.VA_Nominal AS int) AS Nominal,
       CAST(va.VA_BonusArt AS int) AS BonusArt, CAST(va.VA_BonusArtEnde AS int) AS BonusArtEnde
FROM VermAnlagen va
LEFT JOIN VersAnlagen a ON a.Vertraege = va.VA_VPRef
