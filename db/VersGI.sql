-- VersGI: the commercial property details of a contract (Vertraege), line GV.
CREATE TABLE VersGI (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    Betriebsart nvarchar(100),
    VSGesamt money,
    VSEinrichtung money,
    VSWarenVorraete money,
    VSVorsorge money,
    VSElektronik money,
    VSAutoinhalt money,
    VSWerbeanlagen money,
    VSBetriebsschliessung money,
    VSBetriebsunterbrechung money,
    Bedingungswerk nvarchar(200),
    UpdateGarantie bit,
    GoldeneRegel bit,
    VerzichtGrobeFahrlaessigkeit money,
    UnterversicherungsverzichtBis money
);
