-- Vertraege: the contracts; Person is the policyholder.
CREATE TABLE Vertraege (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Kunden decimal(18,0),
    Person decimal(18,0),
    Mitarbeiter decimal(18,0),
    Produkte decimal(18,0),
    Antragsnummer nvarchar(50),
    Endedatum datetime,
    Wiedervorlage datetime,
    Risiken decimal(18,0),
    Gesellschaften decimal(18,0),
    Antragsdatum datetime,
    Policenummer nvarchar(50),
    Beitrag money,
    Zahlweise nvarchar(1),
    Beginndatum datetime
);
