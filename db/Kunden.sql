-- Kunden: the customers; Mitarbeiter is the employee in charge, Person the main person.
CREATE TABLE Kunden (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Nummer nvarchar(50),
    Name nvarchar(100),
    Mitarbeiter decimal(18,0),
    Person decimal(18,0)
);
