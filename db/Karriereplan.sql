-- Karriereplan: the career levels of a client.
CREATE TABLE Karriereplan (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Stufe int,
    Bezeichnung nvarchar(100),
    Mandanten decimal(18,0)
);
