-- Fib4Data_Vertrag_MA: the machinery insurance details (VersMA) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_MA AS
SELECT Vertraege, ID AS MAID, Versicherungssumme, Selbstbehalt, MaschinenMobil, MaschinenStationaer, Feuerversicherung
FROM VersMA
