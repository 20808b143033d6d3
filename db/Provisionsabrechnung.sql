-- Provisionsabrechnung: the billing runs of the clients.
CREATE TABLE Provisionsabrechnung (
    Nummer int NOT NULL,
    Mandanten decimal(18,0) NOT NULL,
    Datum datetime
);
