-- Rechtsformen: the setup list of legal forms.
CREATE TABLE Rechtsformen (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Bezeichnung nvarchar(100),
    JuristischePerson bit
);
