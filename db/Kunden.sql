-- Kunden: the customers; Mitarbeiter is the employee in charge, Person the main person.
-- Typ 1 is a household, 2 a company.
CREATE TABLE Kunden (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Nummer nvarchar(50),
    Name nvarchar(100),
    Mitarbeiter decimal(18,0),
    Person decimal(18,0),
    Titel nvarchar(50),
    Strasse nvarchar(100),
    Hausnummer nvarchar(20),
    Postleitzahl nvarchar(20),
    Ort nvarchar(100),
    Landeskennzeichen nvarchar(10),
    Bemerkung nvarchar(max),
    Status nvarchar(50),
    Kennzeichen nvarchar(50),
    Alleinauftrag bit,
    Herkunft nvarchar(100),
    SGIgnorieren bit,
    Typ tinyint,
    Updatedatum datetime,
    Vorname nvarchar(100)
);
