-- Fehlzeiten: the absences of the employees.
CREATE TABLE Fehlzeiten (
    ID decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Von datetime,
    Bis datetime,
    Zeit decimal(18,2),
    Art nvarchar(50),
    Updatedatum datetime,
    Username nvarchar(128)
);
