-- Vertraegetermine: the processes (dated events with a reason) of the contracts.
CREATE TABLE Vertraegetermine (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Vertraege decimal(18,0),
    Datum datetime,
    Grund nvarchar(50),
    Grundlang nvarchar(255),
    Username nvarchar(128)
);
