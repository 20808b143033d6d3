-- DP_DokPack: the document packages of a client (Mandanten).
CREATE TABLE DP_DokPack (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Mandanten decimal(18,0),
    Bezeichnung nvarchar(100),
    Beschreibung nvarchar(max),
    HtmlFooter nvarchar(max),
    Reihenfolge int
);
