-- lib.Abfehlungsbezeichnungen: the names of the trust-center refusals.
CREATE TABLE lib.Abfehlungsbezeichnungen (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Bezeichnung nvarchar(100)
);
