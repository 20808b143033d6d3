-- Gesellschaften: the insurance companies; BafinNummer is the supervisory number.
CREATE TABLE Gesellschaften (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Nummer nvarchar(20),
    Name nvarchar(50),
    Kurzbezeichnung nvarchar(50),
    BafinNummer bigint,
    Art nvarchar(30),
    Strasse nvarchar(30),
    Hausnummer nvarchar(8),
    Postleitzahl nvarchar(6),
    Ort nvarchar(30),
    Landeskennzeichen nvarchar(3),
    Updatedatum datetime,
    Username nvarchar(128),
    Bemerkung nvarchar(max)
);
