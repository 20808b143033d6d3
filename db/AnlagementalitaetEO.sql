-- AnlagementalitaetEO: the ethical and ecological investment attitude of a person (answers Frage1..Frage4).
CREATE TABLE AnlagementalitaetEO (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    Frage1 int,
    Frage2 bit,
    Frage3 nvarchar(max),
    Frage4 nvarchar(max),
    Username nvarchar(128),
    Updatedatum datetime
);
