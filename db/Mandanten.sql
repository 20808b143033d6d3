-- Mandanten: the clients.
CREATE TABLE Mandanten (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Nummer nvarchar(50),
    Name nvarchar(255),
    Art nvarchar(50),
    Logoname nvarchar(255)
);
