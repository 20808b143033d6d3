-- Fib4Data_Vertrag_IPR: the income protection details (VersIPR) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_IPR AS
SELECT IPR_PoliceRef AS PoliceRef, ID AS IPRId, IPR_Person AS Person, IPR_GarRente AS GarRente, IPR_Beitragsschutz AS Beitragsschutz,
       IPR_Todesfallleistung AS Todesfallleistung, IPR_BeitragsbefreiungAb AS BeitragsbefreiungAb, IPR_Sofortleistung AS Sofortleistung
FROM VersIPR
