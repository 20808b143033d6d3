-- Fib4Data_Vertrag_TV: the technical insurance details (VersTV) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_TV AS
SELECT Vertraege, ID AS TVID, Buerotechnik_VS AS BuerotechnikVS, Buerotechnik_SB AS BuerotechnikSB, Medizientechnik_VS AS MedizientechnikVS,
       Medizientechnik_SB AS Medizientechnik, Elektronik_VS AS ElektronikVS, Elektronik_SB AS ElektronikSB, Aussenversicherung_Welt AS AussenversicherungWelt,
       Aussenversicherung_Europa AS AussenversicherungEuropa, UpdateGarantie, Bedingungswerk, Photovoltaikanlage_Leistung AS PhotovoltaikanlageLeistung,
       Photovoltaikanlage_Baujahr AS PhotovoltaikanlageBaujahr, Photovoltaikanlage_VS AS PhotovoltaikanlageVS
FROM VersTV
