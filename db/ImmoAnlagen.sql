-- ImmoAnlagen: the properties of a customer (Kunden) with their location.
CREATE TABLE ImmoAnlagen (
    ImmoAnlageId bigint IDENTITY(1,1) PRIMARY KEY,
    Kunden decimal(18,0),
    IA_LageStrasse nvarchar(100),
    IA_LageHausnummer nvarchar(20),
    IA_LagePLZ nvarchar(10),
    IA_LageOrt nvarchar(100),
    IA_LageLand nvarchar(3),
    IA_Bezeichnung nvarchar(255),
    IA_LastUpdate datetime
);
