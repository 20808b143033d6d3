-- Fib4Data_Vertrag_TRA: the transport insurance details (VersTRA) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_TRA AS
SELECT Vertraege, ID AS TRAID, VersUmfang, Werkvers_Umsatz AS WerkversUmsatz, Werkvers_VSFahrzeuge AS WerkversVSFahrzeuge, Werkvers_Fahrzeuge AS WerkversFahrzeuge,
       Werkvers_VS AS WerkversVS, Warentransport_Umsatz AS WarentransportUmsatz, Warentransport_VS AS WarentransportVS, Warentransport_Police AS WarentransportPolice,
       Fracht_Haftungshoehe AS FrachtHaftungshoehe, Fracht_Anzahl35 AS FrachtAnzahl35, Fracht_Anzahl75 AS FrachtAnzahl75, Fracht_Anzahl12 AS FrachtAnzahl12,
       Fracht_AnzahlUe12 AS FrachtAnzahlUe12, Aus_Anschrift AS AusAnschrift, Aus_VS AS AusVS, Reisegep_Personen AS ReisegepPersonen, Reisegep_VS AS ReisegepVS
FROM VersTRA
