-- ZieleWuenscheArten: the kinds of wishes (Typ) of a client (Mandanten; 624 holds the common ones).
CREATE TABLE ZieleWuenscheArten (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mandanten decimal(18,0),
    Typ int,
    Name nvarchar(100),
    Reihenfolge int
);
