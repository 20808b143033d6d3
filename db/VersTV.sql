-- VersTV: the technical (electronics, medical, photovoltaic) insurance details of a contract (Vertraege).
CREATE TABLE VersTV (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    Buerotechnik_VS money,
    Buerotechnik_SB money,
    Medizientechnik_VS money,
    Medizientechnik_SB money,
    Elektronik_VS money,
    Elektronik_SB money,
    Aussenversicherung_Welt money,
    Aussenversicherung_Europa money,
    UpdateGarantie bit,
    Bedingungswerk nvarchar(200),
    Photovoltaikanlage_Baujahr int,
    Photovoltaikanlage_Leistung money,
    Photovoltaikanlage_VS money
);
