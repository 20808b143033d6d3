-- Suchtags: saved search terms ("#tag" -> query); Mitarbeiter NULL is a tag shared by all employees.
CREATE TABLE Suchtags (
    ID decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Tag nvarchar(100),
    Query nvarchar(max),
    Mitarbeiter decimal(18,0)
);
