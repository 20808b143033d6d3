-- Fib4Data_Vertrag_Versorgungswerk: the professional pension fund entitlements (Versorgungswerk) as contracts, under the
-- names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_Versorgungswerk AS
SELECT ID AS VersorgungswerkID, Nummer, Person, Versorgungswerke, Art, Monatsrente, AbDatum, BisDatum, Beitrag, Arbeitnehmerbeitrag,
       Arbeitgeberbeitrag, AnteilNachgelagertSteuer, Volle_Erwerbsminderungsrente AS VolleErwerbsminderungsrente,
       Halbe_Erwerbsminderungsrente AS HalbeErwerbsminderungsrente, Kleine_Witwenrente AS KleineWitwenrente,
       Grosse_Witwenrente AS GrosseWitwenrente, Halbwaisenrente, Vollwaisenrente, Bemerkung, PO_Bemerkung AS POBemerkung, Memo,
       Username, Updatedatum
FROM Versorgungswerk
