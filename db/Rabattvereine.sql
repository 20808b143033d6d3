-- Rabattvereine: the discount clubs.
CREATE TABLE Rabattvereine (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Name nvarchar(100),
    Kuerzel nvarchar(100),
    Username nvarchar(128)
);
