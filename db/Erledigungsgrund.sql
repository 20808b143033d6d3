-- Erledigungsgrund: the reasons a service order is closed (Grund, with its long text).
CREATE TABLE Erledigungsgrund (
    Grund nvarchar(50) NOT NULL PRIMARY KEY,
    Lang nvarchar(255)
);
