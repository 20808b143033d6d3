-- Betreuungsgrund: the reasons for a service order (Grund, with its long text).
CREATE TABLE Betreuungsgrund (
    Grund nvarchar(50) NOT NULL PRIMARY KEY,
    Lang nvarchar(255)
);
