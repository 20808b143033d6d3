-- Vertragsstatus: the status history of the contracts, each valid from Datum to Gueltigbis;
-- a change through NeuerStatusMitDetails keeps the amounts the contract had before it.
CREATE TABLE Vertragsstatus (
    ID decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Vertraege decimal(18,0),
    Status nvarchar(50),
    Datum datetime,
    Gueltigbis datetime,
    Bemerkung nvarchar(max),
    Einheiten decimal(18,2),
    Beitrag money,
    Wertungssumme money,
    Updatedatum datetime,
    Username nvarchar(128)
);
