-- DP_Vorlage: the document templates.
CREATE TABLE DP_Vorlage (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Bezeichnung nvarchar(100),
    Dateiname nvarchar(255),
    ExklusivDrucken bit
);
