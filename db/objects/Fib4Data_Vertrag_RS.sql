-- Fib4Data_Vertrag_RS: the private legal protection details of line PRS (VersRS) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_RS AS
SELECT RS_PoliceRef AS PoliceRef, RS_ID AS RSID, RS_NichtSelbst AS NichtSelbst, RS_Verkehr AS Verkehr, RS_Verk_PKW AS VerkPKW, RS_Verk_Krad AS VerkKrad,
       RS_PrivBeruf AS PrivBeruf, RS_PrivVerk AS PrivVerk, RS_PrivWohnGrund AS PrivWohnGrund, RS_WohnSelbst AS WohnSelbst, RS_WohnSelbstAnz AS WohnSelbstAnz,
       RS_WohnVerm AS WohnVerm, RS_WohnVermAnz AS WohnVermAnz, RS_SB_abs AS SBabs, RS_SB_quot AS SBquot, RS_VS_Kaution AS VSKaution, RS_VS_Deckung AS VSDeckung,
       RS_Berechnungsvorgabe AS Berechnungsvorgabe, RS_Durchgehend_VV AS DurchgehendVV, RS_Vorschaeden_Anzahl AS VorschaedenAnzahl,
       RS_Vorschaeden_Hoehe AS VorschaedenHoehe, RS_Art_WohnungGeb AS ArtWohnungGeb, RS_Art_Opfer AS ArtOpfer, RS_Erstberatung_ohne_SB AS ErstberatungOhneSB,
       RS_VS_Deck_unb AS VSDeckUnb, RS_Objekt1_Betrag AS Objekt1Betrag, RS_Objekt1_Bezeichnung AS Objekt1Bezeichnung, RS_Objekt2_Betrag AS Objekt2Betrag,
       RS_Objekt2_Bezeichnung AS Objekt2Bezeichnung, RS_Objekt3_Betrag AS Objekt3Betrag, RS_Objekt3_Bezeichnung AS Objekt3Bezeichnung,
       RS_Objekt4_Betrag AS Objekt4Betrag, RS_Objekt4_Bezeichnung AS Objekt4Bezeichnung, RS_Objekt5_Betrag AS Objekt5Betrag,
       RS_Objekt5_Bezeichnung AS Objekt5Bezeichnung, RS_Tarifauswahl AS Tarifauswahl, rs_Familienrechtsschutz AS Familienrechtsschutz,
       rs_Internetrechtsschutz AS Internetrechtsschutz, rs_Motorrechtsschutz AS Motorrechtsschutz, rs_VWGerichtsschutz AS VWGerichtsschutz,
       RS_Zielgruppe AS Zielgruppe, RS_VorvertragGekuendigtDurch AS VorvertragGekuendigtDurch, RS_WuG_Objektart AS WuGObjektart
FROM VersRS
