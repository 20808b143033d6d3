-- Fib4Data_Gesellschaften: the companies as GesellschaftenService and the search read them.
CREATE VIEW Fib4Data_Gesellschaften AS
SELECT ID, Nummer, Name, Kurzbezeichnung, Art, BafinNummer AS BaFinNummer,
       Strasse, Hausnummer, Postleitzahl, Ort, Landeskennzeichen
FROM Gesellschaften;
