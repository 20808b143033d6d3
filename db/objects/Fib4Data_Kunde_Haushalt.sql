-- Fib4Data_Kunde_Haushalt: the household customers (KID).
CREATE VIEW Fib4Data_Kunde_Haushalt AS
SELECT ID AS KID, Name
FROM Kunden
WHERE Typ = 1;
