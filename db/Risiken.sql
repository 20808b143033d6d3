-- Risiken: the risk profiles of persons and contracts; Groesse in metres, Gewicht in kilograms.
CREATE TABLE Risiken (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    AbgeschAusbildung int,
    Aufsichtfuehrend bit,
    Ausbildung int,
    BeruflicheGefahren int,
    Datum datetime,
    ErlernterBeruf nvarchar(100),
    Fragen bit,
    Gewicht decimal(5,0),
    GGF bit,
    Groesse decimal(5,2),
    Hobby int,
    Kirche bit,
    Konfession nvarchar(50),
    LeitendTaetig bit,
    Motorradfahrer bit,
    Raucher bit,
    Schulabschluss int,
    SonstigeGefahren int,
    Updatedatum datetime
);
