-- Mitarbeiterzusatz: the extras of the employees (Art from MitarbZusaetze).
CREATE TABLE Mitarbeiterzusatz (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Art nvarchar(50),
    Wert nvarchar(255),
    Updatedatum datetime,
    Username nvarchar(128)
);
