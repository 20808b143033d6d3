-- Mitarbeiter: the employees.
CREATE TABLE Mitarbeiter (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Nummer nvarchar(50)
);
