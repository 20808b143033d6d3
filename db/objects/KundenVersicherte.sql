-- KundenVersicherte: the persons of each customer, who may be insured in its contracts.
CREATE VIEW KundenVersicherte AS
SELECT Kunden AS KundenID, ID AS VersichertePerson
FROM Person
WHERE Kunden IS NOT NULL;
