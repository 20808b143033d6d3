-- Produkte: the products; Sparte is the number of its line of business.
CREATE TABLE Produkte (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Sparte nvarchar(50),
    Nummer nvarchar(20),
    Langbezeichnung nvarchar(100),
    Kurzbezeichnung nvarchar(50),
    Tarif nvarchar(100),
    gueltig_ab datetime,
    gueltig_bis datetime,
    Gesellschaften decimal(18,0),
    Bemerkung nvarchar(max),
    USt bit,
    Sterne int,
    Haftpflichtarten decimal(18,0),
    Updatedatum datetime,
    Username nvarchar(128)
);
