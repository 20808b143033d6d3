-- Sparten: the lines of business and their groups.
CREATE TABLE Sparten (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Nummer nvarchar(50),
    Gruppe nvarchar(50),
    Art nvarchar(50)
);
