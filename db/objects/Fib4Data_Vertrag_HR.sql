-- Fib4Data_Vertrag_HR: the household contents details (versHR) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_HR AS
SELECT HR_PoliceRef AS Vertraege, HR_ID AS HRID, HR_Fahrrad AS Fahrrad, HR_Nutzung AS StaendigBewohnt, HR_Bauartklasse AS Bauartklasse,
       HR_Info AS Objektart, HR_Wohnflaeche AS Wohnflaeche, HR_KellerflaecheWohn AS Kellerwohnflaeche, HR_Kellerflaeche AS Kellerflaeche,
       HR_VersSumme AS Versicherungssumme, HR_Durchgehend_VV AS DurchgehendVersichert, HR_Vorschaeden_Anzahl AS VorschaedenAnzahl,
       HR_Vorschaeden_Hoehe AS VorschaedenHoehe, HR_Wertsachen AS Wertsachen, HR_Elementarsch AS Elementar, HR_ZuersZone AS ZuersZone,
       HR_Glas AS Glas, HR_Bedingungswerk AS Bedingungswerk, HR_SB_Abs AS Selbstbeteiligung, HR_Diebstahl AS Diebstahl, HR_Aussen AS Aussen,
       HR_VorvertragGekuendigtDurch AS VorvertragGekuendigtDurch
FROM versHR
