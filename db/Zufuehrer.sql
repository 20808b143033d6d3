-- Zufuehrer: who recruited an employee (ZufuehrerID), under which manager (BezogenerID), with which share.
CREATE TABLE Zufuehrer (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Beginn datetime,
    Ende datetime,
    Prozent decimal(18,4),
    BezogenerID decimal(18,0),
    ZufuehrerID decimal(18,0)
);
