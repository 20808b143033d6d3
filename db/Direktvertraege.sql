-- Direktvertraege: the direct contracts of the employees with companies.
CREATE TABLE Direktvertraege (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Beginn datetime,
    Ende datetime,
    Gesellschaften decimal(18,0),
    Spartengruppe nvarchar(30),
    SP bit,
    Mitarbeiternummer nvarchar(30),
    Bemerkung nvarchar(50),
    Updatedatum datetime,
    Username nvarchar(128)
);
