-- LRU: the records an employee opened; Relation 0 Kunden, 1 Vertraege, 2 Mitarbeiter, 3 Gesellschaften, 4 Bueros, 5 Produkte.
CREATE TABLE LRU (
    ID decimal(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Relation int,
    RelationsID decimal(18,0),
    Mitarbeiter decimal(18,0),
    Updatedatum datetime
);
