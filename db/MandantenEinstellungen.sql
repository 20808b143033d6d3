-- MandantenEinstellungen: the settings of each client (Mandanten), one value per kind (Art).
CREATE TABLE MandantenEinstellungen (
    ID decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Mandanten decimal(18,0),
    Art decimal(18,0),
    Wert nvarchar(max)
);
