-- Bilanzen: the sections of the household balance sheet, in the order Reihenfolge.
CREATE TABLE Bilanzen (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Bezeichnung nvarchar(100),
    Reihenfolge int
);
