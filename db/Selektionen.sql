-- Selektionen: the saved contract searches (Suchvorlage as text) of each user (Benutzer), under a label.
CREATE TABLE Selektionen (
    ID decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Benutzer nvarchar(128),
    Bezeichnung nvarchar(100),
    Selektion nvarchar(max),
    Updatedatum datetime
);
