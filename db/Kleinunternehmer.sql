-- Kleinunternehmer: since when an employee is (or is no longer) a small business.
CREATE TABLE Kleinunternehmer (
    ID decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Seit datetime,
    Kleinunternehmer bit
);
