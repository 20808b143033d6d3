-- Fib4Data_Vertrag_BLV: the BLV details (VersBLV) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_BLV AS
SELECT Vertraege AS VID, ID AS BLVID, Versicherungssumme, Selbstbeteiligung
FROM VersBLV
