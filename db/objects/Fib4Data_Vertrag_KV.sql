-- Fib4Data_Vertrag_KV: the private health details (VersKV) under the names the contract service reads, for all KV lines.
CREATE VIEW Fib4Data_Vertrag_KV AS
SELECT KV_PoliceRef AS Vertraege, ID AS KVID, KV_VerspersonID AS VPID, KV_Ambulant AS Ambulant, KV_Stationaer AS Stationaer,
       KV_Dental AS Dental, KV_Kur AS Kur, KV_KT AS KT, KV_KHT AS KHT, KV_Zusatz AS Zusatz
FROM VersKV
