-- RentAnspruch: the statutory pension entitlements of a person.
CREATE TABLE RentAnspruch (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    Volle_Erwerbsminderungsrente money,
    Halbe_Erwerbsminderungsrente money,
    Kleine_Witwenrente money,
    Grosse_Witwenrente money
);
