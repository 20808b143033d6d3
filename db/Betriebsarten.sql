-- Betriebsarten: the setup list of business types.
CREATE TABLE Betriebsarten (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Bezeichnung nvarchar(100),
    Username nvarchar(128)
);
