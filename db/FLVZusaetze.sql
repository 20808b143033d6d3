-- FLVZusaetze: the fund positions of a fund-linked life or pension contract (Vertraege).
CREATE TABLE FLVZusaetze (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    Anteil decimal(6,2),
    WKN nvarchar(12),
    Wertpapiername nvarchar(50),
    Fondsnutzung tinyint,
    Updatedatum datetime,
    Username nvarchar(128)
);
