-- SB_Schaden: the claims on contracts (Vertrag).
CREATE TABLE SB_Schaden (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Vertrag decimal(18,0),
    Datum datetime
);
