-- Immobilienmentalitaet: the real-estate investment attitude of a person (answers Frage1..Frage6).
CREATE TABLE Immobilienmentalitaet (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    Frage1 int,
    Frage2 int,
    Frage3 int,
    Frage4 int,
    Frage5 int,
    Frage6 bit
);
