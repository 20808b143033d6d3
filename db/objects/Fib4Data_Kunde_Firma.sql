-- Fib4Data_Kunde_Firma: the company customers (KID) with their own person (PersonenID) and company details.
CREATE VIEW Fib4Data_Kunde_Firma AS
SELECT k.ID AS KID, k.Person AS PersonenID, k.Name AS FirmenName, fd.Gesellschaftsform, fd.Gewerbebilanztyp AS Branche,
       fd.Ansprechpartner, fd.Taetigkeit, fd.Tarifgebunden, fd.Tarifvertrag, fd.Freelancer, fd.Mitarbeiter, fd.BAV,
       fd.Dienstleistung, fd.VL, fd.Absatzschwerpunkt, fd.Finanzierungsform, fd.Durchfuehrungswege, fd.Durchdringungsquote,
       fd.ERNeuabschluss, fd.Bewertungssumme, fd.Gesellschaften, fd.Tarife, fd.Tarifgruppen, fd.NeuerRahmenvertrag,
       fd.VLZuschuss, fd.VLInfo
FROM Kunden k
LEFT JOIN Firmendetails fd ON fd.Kunden = k.ID
WHERE k.Typ = 2;
