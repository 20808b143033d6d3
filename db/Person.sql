-- Person: the persons (customers' members, authorities); Kunden is the customer a person belongs to.
CREATE TABLE Person (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Kunden decimal(18,0),
    Name nvarchar(100),
    Vorname nvarchar(100),
    Risiken decimal(18,0)
);
