-- versbet: the details of a participation (BET) contract (Vertraege).
CREATE TABLE versbet (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    Verwendungszweck nvarchar(20),
    Steuerfrei bit,
    SonstVerw nvarchar(30),
    Rentenauszahlung money
);
