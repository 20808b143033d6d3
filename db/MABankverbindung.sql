-- MABankverbindung: the bank accounts of the employees.
CREATE TABLE MABankverbindung (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    IBAN nvarchar(34),
    BIC nvarchar(11),
    Kreditinstitut nvarchar(100),
    Kontoinhaber nvarchar(100),
    Updatedatum datetime,
    Username nvarchar(128)
);
