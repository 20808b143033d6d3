-- Provision: the commission bookings of the employees.
CREATE TABLE Provision (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Vertrag decimal(18,0),
    AbrechDatum datetime,
    Brutto decimal(18,2),
    Stornores decimal(18,2),
    Netto decimal(18,2),
    Einheiten decimal(18,2),
    Art nvarchar(50),
    Provisionsart nvarchar(50),
    Abrechnungsart nvarchar(50),
    Mandanten decimal(18,0),
    GeldeingangMandant decimal(18,0)
);
