-- Fib4Data_Vertrag_HP: the private liability details of line PH (VersHP) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_HP AS
SELECT HP_PoliceRef AS PoliceRef, HP_ID AS PHID, HP_Sparte AS HPSparte, HP_MitPartner AS MitPartner, HP_Anzahl AS Anzahl, HP_LageTank AS LageTank,
       HP_VolumenTank AS VolumenTank, HP_Bootsart AS Bootsart, HP_SegelFlaeche AS SegelFlaeche, HP_MotorLeistung AS MotorLeistung, HP_Motor_kwPS AS MotorkwPS,
       HP_Pauschal AS Pauschal, HP_DeckPers AS DeckPers, HP_DeckSach AS DeckSach, HP_DeckVerm AS DeckVerm, HP_DeckMiet AS DeckMiet, HP_Selbstbehalt AS Selbstbehalt,
       HP_Berechnungsvorgabe AS Berechnungsvorgabe, HP_Durchgehend_VV AS DurchgehendVV, HP_Vorschaeden_Anzahl AS VorschaedenAnzahl,
       HP_Vorschaeden_Hoehe AS VorschaedenHoehe, HP_Besond_Einschl AS BesondEinschl, HP_TH_Hunderasse AS THHunderasse, HP_TH_MischlingsRasse AS THMischlingsRasse,
       HP_TH_Kampfhund AS THKampfhund, HP_TH_Anzahl_Hunde AS THAnzahlHunde, HP_TH_Pferderasse AS THPferderasse, HP_TH_Anzahl_Pferde AS THAnzahlPferde,
       HP_TH_Reitverein AS THReitverein, HP_TH_Kutsche AS THKutsche, HP_TH_AuslandMonat AS THAuslandMonat, HP_TH_Lebensnummer AS THLebensnummer,
       HP_TH_Tiername AS THTiername, HP_Gew_Baujahr AS GewBaujahr, HP_HG_Jahresbruttomiete AS Jahresbruttomiete, HP_HG_ArtVermEinh AS ArtVermEinh,
       HP_HG_AnzVermEinh AS AnzVermEinh, HP_MaklerTrf AS MaklerTrf, HP_LastUpdate AS LastUpdate, HP_E_Nebenber AS ENebenber,
       HP_E_Nebenber_Verdienst AS ENebenberVerdienst, HP_E_Gewaess AS EGewaess, HP_E_Gewaess_Volumen AS EGewaessVolumen, HP_Tarifauswahl AS Tarifauswahl,
       HP_E_BeweglicheSachen AS EBeweglicheSachen, HP_E_Diensthaftpflicht AS EDiensthaftpflicht, HP_E_DiensthaftpflichtPartner AS EDiensthaftpflichtPartner,
       HP_VorvertragGekuendigtDurch AS VorvertragGekuendigtDurch, HP_AnzahlKinder AS AnzahlKinder, HP_BeEntladeschaeden AS BeEntladeschaeden
FROM VersHP
