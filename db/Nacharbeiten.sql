-- Nacharbeiten: the follow-up tasks (service orders) on contracts.
CREATE TABLE Nacharbeiten (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Vertraege decimal(18,0),
    Datum datetime,
    Grundlang nvarchar(255),
    NurInfo bit,
    Erledigtermin datetime,
    Erledigtdatum datetime,
    Autor decimal(18,0),
    ErledigtDurch decimal(18,0),
    Grund nvarchar(50),
    Username nvarchar(128)
);
