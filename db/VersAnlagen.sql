-- VersAnlagen: the term (Fristigkeit) of an investment or savings contract (Vertraege).
CREATE TABLE VersAnlagen (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    Fristigkeit int
);
