-- Fib4Data_Vertrag_GI: the commercial property details of line GV (VersGI) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_GI AS
SELECT Vertraege, ID AS GVID, Betriebsart, VSGesamt, VSEinrichtung, VSWarenVorraete, VSVorsorge, VSElektronik, VSAutoinhalt, VSWerbeanlagen,
       VSBetriebsschliessung, VSBetriebsunterbrechung, Bedingungswerk, UpdateGarantie, GoldeneRegel, VerzichtGrobeFahrlaessigkeit, UnterversicherungsverzichtBis
FROM VersGI
