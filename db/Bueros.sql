-- Bueros: the offices.
CREATE TABLE Bueros (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Nummer nvarchar(50),
    Name nvarchar(255),
    Zusatz nvarchar(255),
    Strasse nvarchar(100),
    Hausnummer nvarchar(20),
    Postleitzahl nvarchar(20),
    Ort nvarchar(100),
    Landeskennzeichen nvarchar(10),
    Mandanten decimal(18,0),
    Updatedatum datetime,
    Username nvarchar(128)
);
