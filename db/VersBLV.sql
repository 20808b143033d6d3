-- VersBLV: the details of a BLV contract (Vertraege).
CREATE TABLE VersBLV (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    Versicherungssumme money,
    Selbstbeteiligung money
);
