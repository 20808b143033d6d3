-- Produkte: the products; Sparte is the number of its line of business.
CREATE TABLE Produkte (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Sparte nvarchar(50)
);
