-- VersLV: the life insurance details of a contract (LV_PoliceRef).
CREATE TABLE VersLV (
    LebenVersId bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    LV_PoliceRef decimal(18,0),
    LV_AblaufLst money,
    LV_Foerderungsart nvarchar(50),
    LV_VersPerson decimal(18,0),
    LV_BUZ_Rente money
);
