-- SparteInvestment: the fund details of a contract (Vertraege); the key is given by the application.
CREATE TABLE SparteInvestment (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Vertraege decimal(18,0),
    Vertragsnummer nvarchar(20),
    Gesellschaften decimal(18,0),
    Ausgabeauf money,
    AnteilPreis decimal(18,6),
    Anlageart nvarchar(30),
    Riester bit,
    VWL bit,
    BeitragBis datetime,
    WKN nvarchar(6),
    ISIN nvarchar(20),
    AnlAktDatum datetime,
    AnlAktwert money,
    Kontokosten money,
    Verwendungszweck nvarchar(30),
    AnzAnteile decimal(18,6),
    Kaufkurs decimal(18,6),
    Zinssatz decimal(18,2)
);
