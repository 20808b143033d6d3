-- Kunde: the customers with their main person, as the household-person query reads them.
CREATE VIEW Kunde AS
SELECT ID, ISNULL(Person, (SELECT MIN(ID) FROM Person WHERE Kunden = Kunden.ID AND PersonArt = 1)) AS Person
FROM Kunden;
