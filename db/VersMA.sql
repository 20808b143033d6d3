-- VersMA: the machinery insurance details of a contract (Vertraege).
CREATE TABLE VersMA (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    Versicherungssumme money,
    Selbstbehalt money,
    MaschinenMobil bit,
    MaschinenStationaer bit,
    Feuerversicherung bit
);
