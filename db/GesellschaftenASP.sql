-- GesellschaftenASP: the contact persons at a company (Gesellschaften).
CREATE TABLE GesellschaftenASP (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Gesellschaften decimal(18,0),
    Ansprechpartner nvarchar(30),
    Funktion nvarchar(254),
    Telefon nvarchar(255),
    Fax nvarchar(20),
    EMail nvarchar(50),
    Mandant decimal(18,0)
);
