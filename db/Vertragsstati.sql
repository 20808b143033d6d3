-- Vertragsstati: the contract statuses (Art) and their group (Gruppe, e.g. 'Vertrag').
CREATE TABLE Vertragsstati (
    Art nvarchar(50) NOT NULL PRIMARY KEY,
    Gruppe nvarchar(50)
);
