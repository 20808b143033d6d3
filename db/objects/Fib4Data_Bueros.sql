-- Fib4Data_Bueros: the offices as BueroService reads them.
CREATE VIEW Fib4Data_Bueros AS
SELECT ID, Nummer, Name, Zusatz, Strasse, Hausnummer, Postleitzahl, Ort, Landeskennzeichen, Mandanten
FROM Bueros;
