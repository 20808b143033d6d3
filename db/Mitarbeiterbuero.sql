-- Mitarbeiterbuero: the offices of the employees, from Beginn to Ende.
CREATE TABLE Mitarbeiterbuero (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Bueros decimal(18,0),
    Beginn datetime,
    Ende datetime,
    Updatedatum datetime,
    Username nvarchar(128)
);
