-- Fib4Data_Vertrag_FRS: the company legal protection details (versFRS) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_FRS AS
SELECT Vertraege AS VID, ID AS FRSID, Versicherungssumme, VS_Unbegrenzt AS VersicherungssummeUnbegrenzt, VersichertesRisiko,
       MitarbeiterTeilzeit AS AnzMitarbeiterTeilzeit, MitarbeiterVollzeit AS AnzMitarbeiterVollzeit, Jahresumsatz, Selbstbehalt,
       Bedingungswerk, WeiterePrivatRS_GF, AnzahlPKW, AnzahlLKW, AnzahlAnhaenger, Inkassodienstleistung, RechtsberatungTelefonisch
FROM versFRS
