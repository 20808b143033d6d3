-- Fib4Data_Vertrag_WGV: the residential building details of line VGV (VersWGV) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_WGV AS
SELECT WGV_PoliceRef AS PoliceRef, WGV_ID AS VGVID, WGV_Objekt AS Objekt, WGV_VS_1914 AS VS1914, WGV_Neubauwert AS Neubauwert, WGV_Bauart AS Bauart,
       WGV_ObjWert AS ObjWert, WGV_GV_Feuer AS GVFeuer, WGV_GV_Sturm AS GVSturm, WGV_GV_LWasser AS GVLWasser, WGV_GV_Elementar AS GVElementar,
       WGV_GebBewohn AS GebBewohn, WGV_Berechnungsvorgabe AS Berechnungsvorgabe, WGV_Durchgehend_VV AS DurchgehendVV,
       WGV_Vorschaeden_Anzahl AS VorschaedenAnzahl, WGV_Vorschaeden_Hoehe AS VorschaedenHoehe, WGV_Baujahr AS Baujahr,
       WGV_qmWohnfl_Keller AS qmWohnflKeller, WGV_qm_Gesamt AS qmGesamt, WGV_GebObjArt AS GebObjArt, WGV_Selbstbeteiligung AS Selbstbeteiligung,
       WGV_Schwimmbad AS Schwimmbad, WGV_Fussbodenheizung AS FussbodenHeizung, WGV_Dachform AS Dachform, WGV_Wiederaufforstung AS Wiederaufforstung,
       WGV_Mutwillige AS Mutwillige, WGV_Ableitungsrohre AS Ableitungsrohre, WGV_Waschmaschinen AS Waschmaschinen, WGV_Rauchmelder AS Rauchmelder,
       WGV_Angebracht AS Angebracht, WGV_SchwimmbadNutzflaeche AS Schwimmbadnutzflaeche, WGV_Carports AS Carports, WGV_Garagen AS Garagen,
       WGV_Sonnenkollektoren AS Sonnenkollektoren, WGV_SonnenkollektorenWert AS SonnenkollektorenWert, WGV_Bauaustattung AS Bauausstattung,
       WGV_Einliegerwohnung AS EinliegerWohnung, WGV_Keller AS Keller, WGV_Feuerrohbau AS Feuerrohbau, WGV_GeschossAnzahl AS Geschossanzahl,
       WGV_Maengel AS Maengel, WGV_Denkmalschutz AS Denkmalschutz, WGV_Leitungswasserschaeden AS Leitungswasserschaeden, WGV_VS_Ermittlung AS VSErmittlung,
       WGV_NG_QM AS NGQM, WGV_NG_Betrag AS NGBetrag, WGV_LWSchaeden AS LWSchaeden, WGV_JahrDichtigkeit AS JahrDichtigkeit,
       WGV_VorvertragGekuendigtDurch AS VorvertragGekuendigtDurch, WGV_Nutzung AS Nutzung, WGV_Versicherungssumme AS Versicherungssumme
FROM VersWGV
