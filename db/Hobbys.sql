-- Hobbys: the setup list of hobbies.
CREATE TABLE Hobbys (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Bezeichnung nvarchar(100)
);
