-- KUBankverbindung: the bank accounts of the customers' persons.
CREATE TABLE KUBankverbindung (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Kunden decimal(18,0),
    Person decimal(18,0),
    IBAN nvarchar(34),
    BIC nvarchar(11),
    Bank nvarchar(100),
    Kreditinstitut nvarchar(100),
    Kontoinhaber nvarchar(100),
    Freistellungsauftrag decimal(18,2),
    Verwendungszweck nvarchar(255),
    Kommentar nvarchar(max),
    Hauptbankverbindung bit,
    Updatedatum datetime,
    Username nvarchar(128)
);
