-- HTMLBausteine: named HTML text blocks of a client (Mandanten; 624 holds the common ones).
CREATE TABLE HTMLBausteine (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Mandanten decimal(18,0),
    Name nvarchar(100),
    HTMLBaustein nvarchar(max)
);
