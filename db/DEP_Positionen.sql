-- DEP_Positionen: the positions of a depot contract (Vertraege).
CREATE TABLE DEP_Positionen (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    WKN nvarchar(6),
    ISIN nvarchar(12),
    Name nvarchar(120),
    Anteile decimal(16,4),
    Anteilspreis decimal(16,4),
    Waehrung nvarchar(3),
    Wert decimal(16,4),
    WertDatum datetime,
    Updatedatum datetime,
    Username nvarchar(128)
);
