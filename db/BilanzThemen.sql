-- BilanzThemen: the consultation topics of a balance-sheet section; Sparte is the line of business (Sparten.ID) it covers.
CREATE TABLE BilanzThemen (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Bilanzen decimal(18,0),
    Bezeichnung nvarchar(100),
    Abkuerzung nvarchar(20),
    Sparte int
);
