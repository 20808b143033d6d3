-- BER_Personen: the persons of each customer (Kunden) as the conversation protocol lists them.
CREATE VIEW BER_Personen AS
SELECT ID, Kunden, Vorname, Name, PersonArt, Geburtsdatum
FROM Person
WHERE Kunden IS NOT NULL;
