-- VersIPR: the income protection details of a contract (IPR_PoliceRef) for an insured person.
CREATE TABLE VersIPR (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    IPR_PoliceRef decimal(18,0),
    IPR_Person decimal(18,0),
    IPR_GarRente money,
    IPR_Beitragsschutz int,
    IPR_Todesfallleistung money,
    IPR_BeitragsbefreiungAb int,
    IPR_Sofortleistung int
);
