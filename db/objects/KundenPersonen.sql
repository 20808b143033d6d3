-- KundenPersonen: which persons belong to which customer.
CREATE VIEW KundenPersonen AS
SELECT Kunden AS KundenID, ID AS PersonID
FROM Person
WHERE Kunden IS NOT NULL
UNION SELECT ID, Person FROM Kunden WHERE Person IS NOT NULL;
