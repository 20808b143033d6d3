-- Kunde: the customers with their main person, as the household-person query reads them.
CREATE VIEW Kunde AS
SELECT ID, Person
FROM Kunden;
