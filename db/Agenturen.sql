-- Agenturen: the broker's agency numbers at a company (Gesellschaft).
CREATE TABLE Agenturen (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mandant decimal(18,0),
    Gesellschaft decimal(18,0),
    Agenturnummer nvarchar(20),
    Hauptnummer bit,
    Bemerkung nvarchar(240),
    Von datetime,
    Bis datetime,
    Username nvarchar(128),
    Updatedatum datetime
);
