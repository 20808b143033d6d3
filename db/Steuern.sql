-- Steuern: the tax data of a person and its tax adviser.
CREATE TABLE Steuern (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    Steuernummer nvarchar(50),
    TIN nvarchar(20),
    Steuerklasse int,
    Finanzamt nvarchar(100),
    Kinderfreibetrag decimal(5,1),
    Steuerberater nvarchar(100),
    Steuerberaterstrasse nvarchar(100),
    Steuerberaterhausnummer nvarchar(20),
    SteuerberaterPLZ nvarchar(20),
    SteuerberaterOrt nvarchar(100),
    SteuerberaterTelefon nvarchar(50),
    SteuerberaterHandy nvarchar(50),
    SteuerberaterFax nvarchar(50),
    SteuerberaterMail nvarchar(100),
    SteuerberaterWebsite nvarchar(100),
    Veranlagung nvarchar(50)
);
