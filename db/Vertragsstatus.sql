-- Vertragsstatus: the status history of the contracts, each valid from Datum to Gueltigbis.
CREATE TABLE Vertragsstatus (
    ID decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Vertraege decimal(18,0),
    Status nvarchar(50),
    Datum datetime,
    Gueltigbis datetime
);
