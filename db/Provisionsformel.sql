-- Provisionsformel: the commission formulas of a product (Produkte) for a client (Mandanten);
-- Geldeingang is the client receiving the money, NULL when it is the formula's client.
CREATE TABLE Provisionsformel (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Produkte decimal(18,0),
    Mandanten decimal(18,0),
    Geldeingang decimal(18,0),
    Provisionsart nvarchar(10),
    Vorlaufzeit int,
    Anzahlraten int,
    Stornohaftung int,
    Stornoprozente decimal(5,2),
    Verteilungsart int,
    Beginn datetime,
    Ende datetime,
    Eingang nvarchar(255),
    Ausgang nvarchar(255),
    Updatedatum datetime,
    Username nvarchar(128)
);
