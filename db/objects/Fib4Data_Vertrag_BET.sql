-- Fib4Data_Vertrag_BET: the participation details (versbet) with their term (VersAnlagen) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_BET AS
SELECT b.Vertraege, b.Verwendungszweck, a.Fristigkeit
FROM versbet b
LEFT JOIN VersAnlagen a ON a.Vertraege = b.Vertraege
