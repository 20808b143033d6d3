-- Fib4Data_Vertrag_MO: the motorcycle details of line MO, kept like the motor vehicle details in VersKFZ, under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_MO AS
SELECT KFZ_PoliceRef AS PoliceRef, KFZ_ID AS KFZID, KFZ_Kennz AS Kennz, KFZ_Kennzeichenart AS Kennzeichenart, KFZ_Kaskoart AS Kaskoart,
       KFZ_HSN AS HSN, KFZ_Typ AS Typ, KFZ_TSN AS TSN, KFZ_HP_Deckung AS HPDeckung, KFZ_HP_SF AS HPSF, KFZ_KASKO_SF AS KaskoSF,
       KFZ_VK_SB AS VKSB, KFZ_TK_SB AS TKSB, KFZ_Fahrzeugidentnummer AS Fahrzeugidentnummer, KFZ_SF_Sondereinstufung AS SFSondereinstufung
FROM VersKFZ
