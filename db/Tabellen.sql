-- Tabellen: for each table, the counters that Util.UpdateTabellen keeps (highest ID and number).
CREATE TABLE Tabellen (
    ID decimal(18, 0) NOT NULL PRIMARY KEY,
    Name nvarchar(100) NOT NULL,
    MaxID decimal(18, 0) NULL,
    MaxNummer decimal(18, 0) NULL
);
