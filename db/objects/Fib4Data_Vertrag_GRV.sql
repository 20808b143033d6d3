-- Fib4Data_Vertrag_GRV: the statutory pension entitlements (RentAnspruch) as GRV contracts, under the names the contract
-- service reads; the type (Art) is not stored.
CREATE VIEW Fib4Data_Vertrag_GRV AS
SELECT ID AS GRVID, CAST(NULL AS int) AS Art, RA_DatumVon AS RADatumVon, RA_DatumBis AS DatumBis, RA_Rente AS Rente,
       RA_PersonArt AS PersonArt, RA_LastUpdate AS LastUpdate, Person, RA_EUBUWartezeit AS EUBUWartezeit, RA_Steigerung AS Steigerung,
       RA_Rentenart AS Rentenart, RA_Entgeltpunkte AS RAEntgeltPunkte, RA_EinzahlungBis AS EinzahlungBis, RA_Bemerkung AS RABemerkung,
       Username, Updatedatum, DatumVon, Volle_Erwerbsminderungsrente AS VolleErwerbsminderungsrente,
       Halbe_Erwerbsminderungsrente AS HalbeErwerbsminderungsrente, Renten_Kuenftig AS RentenKuenftig, Renten_Erreicht AS RentenErreicht,
       Rentenwert, Rentenanpasssungssatz1 AS Rentenanpasssungssatz, Rentenanpasssungsbetrag1, Rentenanpasssungssatz2,
       Rentenanpasssungsbetrag2, Entgeltpunkte, Kleine_Witwenrente AS KleineWitwenrente, Grosse_Witwenrente AS GrosseWitwenrente,
       EMBUWartezeiterfuellt, EinzahlungenBis, Halbwaisenrente, Vollwaisenrente
FROM RentAnspruch
