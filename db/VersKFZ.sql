-- VersKFZ: the motor vehicle details of a contract (KFZ_PoliceRef).
CREATE TABLE VersKFZ (
    KFZ_ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    KFZ_PoliceRef decimal(18,0),
    KFZ_Kennz nvarchar(20),
    KFZ_HSN nvarchar(10),
    KFZ_Typ nvarchar(100),
    KFZ_TSN nvarchar(10),
    KFZ_HP_Deckung nvarchar(50),
    KFZ_HP_SF nvarchar(10),
    KFZ_KASKO_SF nvarchar(10),
    KFZ_VK_SB money,
    KFZ_TK_SB money,
    KFZ_Kennzeichenart nvarchar(50),
    KFZ_Fahrzeugidentnummer nvarchar(50),
    KFZ_Kaskoart nvarchar(50),
    KFZ_SF_Sondereinstufung bit
);
