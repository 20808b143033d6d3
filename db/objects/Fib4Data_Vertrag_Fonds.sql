-- Fib4Data_Vertrag_Fonds: the fund details (SparteInvestment) with their term (VersAnlagen) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_Fonds AS
SELECT i.Vertraege, i.ID AS InvestID, i.Gesellschaften, i.Vertragsnummer, i.Ausgabeauf, i.AnteilPreis, i.Anlageart, i.Riester, i.VWL,
       i.BeitragBis, i.WKN, i.ISIN, i.AnlAktDatum, i.AnlAktwert, i.Kontokosten, i.Verwendungszweck, i.AnzAnteile, i.Kaufkurs, i.Zinssatz,
       a.Fristigkeit
FROM SparteInvestment i
LEFT JOIN VersAnlagen a ON a.Vertraege = i.Vertraege
