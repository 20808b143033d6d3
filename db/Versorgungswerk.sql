-- Versorgungswerk: the pension entitlements of a person from a professional pension fund, from AbDatum.
CREATE TABLE Versorgungswerk (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    AbDatum datetime,
    Volle_Erwerbsminderungsrente money,
    Halbe_Erwerbsminderungsrente money,
    Kleine_Witwenrente money,
    Grosse_Witwenrente money
);
