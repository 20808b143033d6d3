-- PersonenRabattvereine: the discount club memberships of companies' own persons.
CREATE TABLE PersonenRabattvereine (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    Rabattverein decimal(18,0),
    Username nvarchar(128),
    Updatedatum datetime
);
