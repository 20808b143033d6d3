-- ZieleWuensche: a customer's wish of one kind, with its priority (0..6).
CREATE TABLE ZieleWuensche (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Kunden decimal(18,0),
    ZieleWuenscheArten decimal(18,0),
    Wunsch nvarchar(max),
    Prioritaet int,
    Usernamen nvarchar(128),
    Updatedatum datetime
);
