-- Mitarbeiterstufe: the career levels of the employees, from Beginn to Ende.
CREATE TABLE Mitarbeiterstufe (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Karriereplan decimal(18,0),
    Beginn datetime,
    Ende datetime,
    Prozent decimal(18,4),
    SPTeilung bit,
    Updatedatum datetime,
    Username nvarchar(128)
);
