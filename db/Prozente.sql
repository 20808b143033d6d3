-- Prozente: the percentage tables of the clients.
CREATE TABLE Prozente (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mandanten decimal(18,0),
    Mitarbeiter decimal(18,0),
    Produkt decimal(18,0),
    Stufe decimal(18,0),
    Sparte nvarchar(100),
    Spartengruppe nvarchar(100),
    ProvArt nvarchar(50),
    Prozent decimal(18,4),
    BPProzent decimal(18,4),
    Stornoreserve decimal(18,4),
    GueltigAb datetime,
    GueltigBis datetime,
    Pauschal bit,
    Formel nvarchar(max),
    Updatedatum datetime,
    Username nvarchar(128)
);
