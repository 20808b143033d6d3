-- Rechtsformen: the setup list of legal forms.
CREATE TABLE Rechtsformen (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Bezeichnung nvarchar(100),
    JuristischePerson bit
);
