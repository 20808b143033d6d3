-- Mitarbeiterstrukt: the superiors of the employees per client; Direkt > 0 marks a direct superior.
CREATE TABLE Mitarbeiterstrukt (
    _ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Vorgesetzter decimal(18,0),
    Mandant decimal(18,0),
    Beginn datetime,
    Ende datetime,
    Direkt int,
    Updatedatum datetime,
    Username nvarchar(128)
);
