-- Person: the persons (customers' members, authorities); Kunden is the customer a person belongs to.
CREATE TABLE Person (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Kunden decimal(18,0),
    Name nvarchar(100),
    Vorname nvarchar(100),
    Risiken decimal(18,0),
    PersonArt smallint,
    Titel nvarchar(50),
    Geburtsname nvarchar(100),
    Geburtsort nvarchar(100),
    Geburtsdatum datetime,
    Geschlecht nvarchar(1),
    Anredepronomen int,
    Familienstand int,
    Gueterstand int,
    Sterbedatum datetime,
    Sozialversicherungsnummer nvarchar(20),
    Updatedatum datetime,
    Username nvarchar(128)
);
