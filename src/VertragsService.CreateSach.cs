/*
 * Writes the detail record of one contract into the table for its line of business, with one
 * private method per line of business, each taking a DTO whose Id links the new row to the
 * contract. Every method builds a fixed parameterized INSERT and sends it through the shared
 * Connection with the placeholder name before each value. CreatePH and CreateGUV insert straight
 * away, while the other methods call their Validate method first. CreateTV, CreateVH and CreateVGV
 * also read back the new row's identity, store it on the DTO and then hand it to a Rebuild method,
 * so those child rows can only be written after the insert. Nothing here commits or rolls back the
 * shared Transaction.
 */
using System;
using BJ.DB;
using Alnolin.Agenta.Vertrag;

namespace Alnolin.Agenta.DB
{
    public partial class VertragsService
    {
        private partial class DetailsCreator
        {
            private void CreatePH(PHDto v)
            {
                // The column list and the VALUES list must keep the same count and order, because
                // the database pairs them by position; the last column, HP_PoliceRef, pairs with
                // @VID. Adding a column means adding the column here, a placeholder at the same
                // position, and a name/value pair in the call below.
                const string SQL = @"INSERT INTO VersHP (
HP_Sparte,HP_MitPartner,HP_Anzahl,HP_LageTank,HP_VolumenTank,HP_Bootsart,HP_SegelFlaeche,HP_MotorLeistung,HP_Motor_kwPS,HP_Pauschal,HP_DeckPers,HP_DeckSach,HP_DeckVerm,HP_DeckMiet,HP_Selbstbehalt,HP_Berechnungsvorgabe,HP_Durchgehend_VV, HP_Vorschaeden_Anzahl, HP_Vorschaeden_Hoehe, 
HP_Besond_Einschl, HP_TH_Hunderasse, HP_TH_MischlingsRasse, HP_TH_Kampfhund, HP_TH_Anzahl_Hunde, HP_TH_Pferderasse, HP_TH_Anzahl_Pferde, HP_TH_Reitverein, HP_TH_Kutsche, HP_TH_AuslandMonat, HP_TH_Lebensnummer, HP_TH_Tiername, HP_Gew_Baujahr, HP_HG_Jahresbruttomiete, HP_HG_ArtVermEinh, HP_HG_AnzVermEinh, HP_MaklerTrf, HP_LastUpdate, HP_E_Nebenber, HP_E_Nebenber_Verdienst, HP_E_Gewaess, HP_E_Gewaess_Volumen, HP_Tarifauswahl, HP_E_BeweglicheSachen, HP_E_Diensthaftpflicht, HP_E_DiensthaftpflichtPartner, HP_VorvertragGekuendigtDurch, HP_AnzahlKinder, HP_BeEntladeschaeden, HP_PoliceRef)
VALUES (@HP_Sparte,@HP_MitPartner,@HP_Anzahl,@HP_LageTank,@HP_VolumenTank,@HP_Bootsart,@HP_SegelFlaeche,@HP_MotorLeistung,@HP_Motor_kwPS,@HP_Pauschal,@HP_DeckPers,@HP_DeckSach,@HP_DeckVerm,@HP_DeckMiet,@HP_Selbstbehalt,@HP_Berechnungsvorgabe,@HP_Durchgehend_VV,@HP_Vorschaeden_Anzahl,@HP_Vorschaeden_Hoehe,@HP_Besond_Einschl,@HP_TH_Hunderasse,@HP_TH_MischlingsRasse,@HP_TH_Kampfhund,@HP_TH_Anzahl_Hunde,@HP_TH_Pferderasse,@HP_TH_Anzahl_Pferde,@HP_TH_Reitverein,@HP_TH_Kutsche,@HP_TH_AuslandMonat,@HP_TH_Lebensnummer,@HP_TH_Tiername,@HP_Gew_Baujahr,@HP_HG_Jahresbruttomiete,@HP_HG_ArtVermEinh,@HP_HG_AnzVermEinh,@HP_MaklerTrf,@HP_LastUpdate,@HP_E_Nebenber,@HP_E_Nebenber_Verdienst,@HP_E_Gewaess,@HP_E_Gewaess_Volumen,@HP_Tarifauswahl,@HP_E_BeweglicheSachen,@HP_E_Diensthaftpflicht,@HP_E_DiensthaftpflichtPartner,@HP_VorvertragGekuendigtDurch,@HP_AnzahlKinder,@HP_BeEntladeschaeden,@VID)";

                // The name/value pairs follow the placeholder names, not the column order: @VID
                // comes first here although its placeholder is last. ArtVermEinh is nullable and
                // goes through GetValueOrDefault, so a null is passed as the default of its
                // underlying type (0 for a numeric type) rather than as null. The other properties
                // are passed without that conversion. LastUpdate comes from the DTO and is not set
                // by the database.
                Connection.ExecuteNonQueryEx(SQL, Transaction, "@VID", v.Id, "@HP_Sparte", v.HPSparte, "@HP_MitPartner", v.MitPartner, "@HP_Anzahl", v.Anzahl, "@HP_LageTank", v.LageTank, "@HP_VolumenTank", v.VolumenTank, "@HP_Bootsart", v.Bootsart,
                "@HP_SegelFlaeche", v.SegelFlaeche, "@HP_MotorLeistung", v.MotorLeistung, "@HP_Motor_kwPS", v.MotorkwPS, "@HP_Pauschal", v.Pauschal, "@HP_DeckPers", v.DeckPers, "@HP_DeckSach", v.DeckSach, "@HP_DeckVerm", v.DeckVerm, "@HP_DeckMiet", v.DeckMiet,
                "@HP_Selbstbehalt", v.Selbstbehalt, "@HP_Berechnungsvorgabe", v.Berechnungsvorgabe, "@HP_Durchgehend_VV", v.DurchgehendVV, "@HP_Vorschaeden_Anzahl", v.VorschaedenAnzahl, "@HP_Vorschaeden_Hoehe", v.VorschaedenHoehe, "@HP_Besond_Einschl", v.BesondEinschl,
                "@HP_TH_Hunderasse", v.THHunderasse, "@HP_TH_MischlingsRasse", v.THMischlingsRasse, "@HP_TH_Kampfhund", v.THKampfhund, "@HP_TH_Anzahl_Hunde", v.THAnzahlHunde, "@HP_TH_Pferderasse", v.THPferderasse, "@HP_TH_Anzahl_Pferde", v.THAnzahlPferde,
                "@HP_TH_Reitverein", v.THReitverein, "@HP_TH_Kutsche", v.THKutsche, "@HP_TH_AuslandMonat", v.THAuslandMonat, "@HP_TH_Lebensnummer", v.THLebensnummer, "@HP_TH_Tiername", v.THTiername, "@HP_Gew_Baujahr", v.GewBaujahr, "@HP_HG_Jahresbruttomiete", v.Jahresbruttomiete,
                "@HP_HG_ArtVermEinh", v.ArtVermEinh.GetValueOrDefault(), "@HP_HG_AnzVermEinh", v.AnzVermEinh, "@HP_MaklerTrf", v.MaklerTrf, "@HP_LastUpdate", v.LastUpdate, "@HP_E_Nebenber", v.ENebenber, "@HP_E_Nebenber_Verdienst", v.ENebenberVerdienst, "@HP_E_Gewaess", v.EGewaess, "@HP_E_Gewaess_Volumen", v.EGewaessVolumen,
                 "@HP_Tarifauswahl", v.Tarifauswahl, "@HP_E_BeweglicheSachen", v.EBeweglicheSachen, "@HP_E_Diensthaftpflicht", v.EDiensthaftpflicht, "@HP_E_DiensthaftpflichtPartner", v.EDiensthaftpflichtPartner, "@HP_VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch, "@HP_AnzahlKinder", v.AnzahlKinder, "@HP_BeEntladeschaeden", v.BeEntladeschaeden);
            }

            /// <summary>
            /// Writes the VersRS row for a contract once ValidateRS has seen the DTO. Like
            /// CreatePH, it reads back no identity, and the only link to the contract is
            /// RS_PoliceRef.
            /// </summary>
            private void CreateRS(RSDto v)
            {
                // Runs before the INSERT, so whatever ValidateRS checks is applied while no row
                // for this DTO exists yet.
                ValidateRS(v);

                // The placeholders drop the RS_ prefix of their columns, so RS_SB_abs is filled
                // from @SB_abs, and @PoliceRef fills RS_PoliceRef with the contract Id. A new
                // column needs both a column entry and a placeholder at the matching position.
                const string SQL = @"INSERT INTO VersRS  (
RS_NichtSelbst,RS_Verkehr,RS_Verk_PKW,RS_Verk_Krad,RS_PrivBeruf,RS_PrivVerk,RS_PrivWohnGrund,RS_WohnSelbst,RS_WohnSelbstAnz,RS_WohnVerm,RS_WohnVermAnz,RS_SB_abs,RS_SB_quot,RS_VS_Kaution,RS_VS_Deckung,RS_Berechnungsvorgabe,RS_Durchgehend_VV, RS_Vorschaeden_Anzahl, RS_Vorschaeden_Hoehe,
RS_Art_WohnungGeb,RS_Art_Opfer,RS_Erstberatung_ohne_SB,RS_VS_Deck_unb,RS_Objekt1_Betrag,RS_Objekt1_Bezeichnung,RS_Objekt2_Betrag,RS_Objekt2_Bezeichnung,RS_Objekt3_Betrag,RS_Objekt3_Bezeichnung, RS_Objekt4_Betrag,RS_Objekt4_Bezeichnung,RS_Objekt5_Betrag,RS_Objekt5_Bezeichnung,RS_Tarifauswahl,rs_Familienrechtsschutz,rs_Internetrechtsschutz, rs_Motorrechtsschutz,rs_VWGerichtsschutz,RS_Zielgruppe,RS_VorvertragGekuendigtDurch,RS_WuG_Objektart, RS_PoliceRef)
VALUES (@NichtSelbst,@Verkehr,@Verk_PKW,@Verk_Krad,@PrivBeruf,@PrivVerk,@PrivWohnGrund,@WohnSelbst,@WohnSelbstAnz,@WohnVerm,@WohnVermAnz,@SB_abs,@SB_quot,@VS_Kaution,@VS_Deckung,@Berechnungsvorgabe,@Durchgehend_VV,@Vorschaeden_Anzahl,@Vorschaeden_Hoehe,
@Art_WohnungGeb,@Art_Opfer,@Erstberatung_ohne_SB,@VS_Deck_unb,@Objekt1_Betrag,@Objekt1_Bezeichnung,@Objekt2_Betrag,@Objekt2_Bezeichnung,@Objekt3_Betrag,@Objekt3_Bezeichnung, @Objekt4_Betrag,@Objekt4_Bezeichnung,@Objekt5_Betrag,@Objekt5_Bezeichnung,@Tarifauswahl,@Familienrechtsschutz,@Internetrechtsschutz, @Motorrechtsschutz,@VWGerichtsschutz,@Zielgruppe,@VorvertragGekuendigtDurch,@WuG_Objektart, @PoliceRef)";
                // v.Id is bound to @PoliceRef and not to @VID as in the other methods. The five
                // Objekt slots go in as fixed amount/label pairs, with Objekt1Betrag next to
                // Objekt1Bezeichnung and so on up to Objekt5. A sixth slot would therefore need
                // new columns, placeholders and pairs.
                Connection.ExecuteNonQueryEx(SQL, Transaction, "@PoliceRef", v.Id, "@NichtSelbst", v.NichtSelbst, "@Verkehr", v.Verkehr, "@Verk_PKW", v.VerkPKW, "@Verk_Krad", v.VerkKrad, "@PrivBeruf", v.PrivBeruf, "@PrivVerk", v.PrivVerk, "@PrivWohnGrund", v.PrivWohnGrund, "@WohnSelbst", v.WohnSelbst, "@WohnSelbstAnz", v.WohnSelbstAnz, "@WohnVerm", v.WohnVerm,
                "@WohnVermAnz", v.WohnVermAnz, "@SB_abs", v.SBabs, "@SB_quot", v.SBquot, "@VS_Kaution", v.VSKaution, "@VS_Deckung", v.VSDeckung, "@Berechnungsvorgabe", v.Berechnungsvorgabe, "@Durchgehend_VV", v.DurchgehendVV, "@Vorschaeden_Anzahl", v.VorschaedenAnzahl, "@Vorschaeden_Hoehe", v.VorschaedenHoehe,
                "@Art_WohnungGeb", v.ArtWohnungGeb, "@Art_Opfer", v.ArtOpfer, "@Erstberatung_Ohne_SB", v.ErstberatungOhneSB, "@VS_Deck_Unb", v.VSDeckUnb, "@Objekt1_Betrag", v.Objekt1Betrag, "@Objekt1_Bezeichnung", v.Objekt1Bezeichnung, "@Objekt2_Betrag", v.Objekt2Betrag,
                 "@Objekt2_Bezeichnung", v.Objekt2Bezeichnung, "@Objekt3_Betrag", v.Objekt3Betrag, "@Objekt3_Bezeichnung", v.Objekt3Bezeichnung, "@Objekt4_Betrag", v.Objekt4Betrag, "@Objekt4_Bezeichnung", v.Objekt4Bezeichnung, "@Objekt5_Betrag", v.Objekt5Betrag, "@Objekt5_Bezeichnung", v.Objekt5Bezeichnung, "@Tarifauswahl", v.Tarifauswahl,
                "@Familienrechtsschutz", v.Familienrechtsschutz, "@Internetrechtsschutz", v.Internetrechtsschutz, "@Motorrechtsschutz", v.Motorrechtsschutz, "@VWGerichtsschutz", v.VWGerichtsschutz, "@Zielgruppe", v.Zielgruppe, "@VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch, "@WuG_Objektart", v.WuGObjektart);
            }

            /// <summary>
            /// Writes the VersTV row, stores its new identity in v.TVID, then rebuilds the rows
            /// listed in v.Risikoorte under that id. The order matters because the rebuild needs
            /// the id that the insert produced.
            /// </summary>
            private void CreateTV(TVDto v)
            {
                // Called before any SQL runs, so the DTO is checked before the VersTV row or its
                // Risikoorte rows are written.
                ValidateTV(v);

                // The second statement selects SCOPE_IDENTITY(), the identity generated by the
                // INSERT in the same scope, cast to int and named Id. The batch therefore returns
                // the new row's key as its result, and Vertraege receives the contract Id through
                // @VID.
                const string SQL = @"INSERT INTO VersTV (Buerotechnik_VS,Buerotechnik_SB,Medizientechnik_VS,Medizientechnik_SB,Elektronik_VS,Elektronik_SB,Aussenversicherung_Welt,Aussenversicherung_Europa,UpdateGarantie,Bedingungswerk,Photovoltaikanlage_Baujahr,Photovoltaikanlage_Leistung,Photovoltaikanlage_VS, Vertraege)
VALUES (@Buerotechnik_VS,@Buerotechnik_SB,@Medizientechnik_VS,@Medizientechnik_SB,@Elektronik_VS,@Elektronik_SB,@Aussenversicherung_Welt,@Aussenversicherung_Europa,@UpdateGarantie,@Bedingungswerk,@Photovoltaikanlage_Baujahr,@Photovoltaikanlage_Leistung,@Photovoltaikanlage_VS, @VID); 
SELECT CAST(SCOPE_IDENTITY() AS int) AS Id";

                // The value InsertDetail returns from this batch is stored in v.TVID, so after
                // this method the caller also finds the new key on the DTO.
                v.TVID = InsertDetail(SQL, "@VID", v.Id, "@Buerotechnik_VS", v.BuerotechnikVS, "@Buerotechnik_SB", v.BuerotechnikSB, "@Medizientechnik_VS", v.MedizintechnikVS, "@Medizientechnik_SB", v.MedizintechnikSB, "@Elektronik_VS", v.ElektronikVS, "@Elektronik_SB", v.ElektronikSB, "@Aussenversicherung_Welt", v.AussenversicherungWelt, "@Aussenversicherung_Europa", v.AussenversicherungEuropa,
                        "@UpdateGarantie", v.UpdateGarantie, "@Bedingungswerk", v.Bedingungswerk, "@Photovoltaikanlage_Baujahr", v.PhotovoltaikanlageBaujahr, "@Photovoltaikanlage_Leistung", v.PhotovoltaikanlageLeistung, "@Photovoltaikanlage_VS", v.PhotovoltaikanlageVS);

                // Passes the table name "versTV", the new TVID and v.Risikoorte, which ties the
                // rebuilt rows to this VersTV row rather than to the contract Id. This call has to
                // stay after the assignment of v.TVID above.
                RebuildImmoAnlagen("versTV", v.TVID, v.Risikoorte);

            }

            /// <summary>
            /// Writes the VersTRA row after ValidateTRA. It reads back no identity and builds no
            /// child rows, so the only link to the contract is Vertraege = v.Id.
            /// </summary>
            private void CreateTRA(TRADto v)
            {
                // Checks the DTO before the INSERT runs.
                ValidateTRA(v);

                // The four Fracht_Anzahl columns are separate counts, filled one-to-one from
                // FrachtAnzahl35, FrachtAnzahl75, FrachtAnzahl12 and FrachtAnzahlUe12. Their order
                // in VALUES must match the column list.
                const string SQL = @"INSERT INTO VersTRA (VersUmfang,Werkvers_Umsatz,Werkvers_VSFahrzeuge,Werkvers_Fahrzeuge,Werkvers_VS,Warentransport_Umsatz,Warentransport_VS,Warentransport_Police,Fracht_Haftungshoehe,Fracht_Anzahl35,Fracht_Anzahl75,Fracht_Anzahl12,Fracht_AnzahlUe12,Aus_Anschrift,Aus_VS,Reisegep_Personen,Reisegep_VS,Vertraege)
VALUES (@VersUmfang,@Werkvers_Umsatz,@Werkvers_VSFahrzeuge,@Werkvers_Fahrzeuge,@Werkvers_VS,@Warentransport_Umsatz,@Warentransport_VS,@Warentransport_Police,@Fracht_Haftungshoehe,@Fracht_Anzahl35,@Fracht_Anzahl75,@Fracht_Anzahl12,@Fracht_AnzahlUe12,@Aus_Anschrift,@Aus_VS,@Reisegep_Personen,@Reisegep_VS,@VID)";

                // @VID carries v.Id into the Vertraege column. Every other pair maps one DTO
                // property to one placeholder of the same name without the underscore.
                Connection.ExecuteNonQueryEx(SQL, Transaction, "@VID", v.Id, "@VersUmfang", v.VersUmfang, "@Werkvers_Umsatz", v.WerkversUmsatz, "@Werkvers_VSFahrzeuge", v.WerkversVSFahrzeuge, "@Werkvers_Fahrzeuge", v.WerkversFahrzeuge,
                "@Werkvers_VS", v.WerkversVS, "@Warentransport_Umsatz", v.WarentransportUmsatz, "@Warentransport_VS", v.WarentransportVS, "@Warentransport_Police", v.WarentransportPolice, "@Fracht_Haftungshoehe", v.FrachtHaftungshoehe, "@Fracht_Anzahl35", v.FrachtAnzahl35,
                "@Fracht_Anzahl75", v.FrachtAnzahl75, "@Fracht_Anzahl12", v.FrachtAnzahl12, "@Fracht_AnzahlUe12", v.FrachtAnzahlUe12, "@Aus_Anschrift", v.AusAnschrift, "@Aus_VS", v.AusVS, "@Reisegep_Personen", v.ReisegepPersonen, "@Reisegep_VS", v.ReisegepVS);
            }


            /// <summary>
            /// Follows the same insert-then-rebuild shape as CreateTV: ValidateVH runs, the VersVH
            /// row is inserted with its identity read back into v.VHID, and the Betriebsarten rows
            /// are then rebuilt for that id.
            /// </summary>
            private void CreateVH(VHDto v)
            {
                // Runs first, so the checks happen before the VersVH row or its Betriebsarten
                // exist.
                ValidateVH(v);
                // As in CreateTV, the batch ends with SELECT CAST(SCOPE_IDENTITY() AS int) AS Id,
                // so its result is the int key of the row just inserted. Vertraege takes the
                // contract Id via @VID.
                const string SQL = @"INSERT INTO VersVH (Versicherungssumme,Personen,Jahresumsatz,Bedingungswerk,UpdateGarantie,VersicherungssummeCyber,SelbstbehaltCyber,DnO_Versicherungssumme,DnO_Selbstbehalt,DnO_Unternehmensdeckung,DnO_PersoenlicheDnO,DnO_SelbstbehaltsdeckungVorstand,DnO_Maximierung,Buergschaft_Art,VersUmfang,VertrauensschadenVersicherungssumme,VertrauensschadenMaximierung,WarenkreditVersicherungssumme,SelbstbehaltVermoegenschaden,SelbstbehaltVertrauensschaden,MaximierungVermoegenschaden, Vertraege)
VALUES(@Versicherungssumme,@Personen,@Jahresumsatz,@Bedingungswerk,@UpdateGarantie,@VersicherungssummeCyber,@SelbstbehaltCyber,@DnO_Versicherungssumme,@DnO_Selbstbehalt,@DnO_Unternehmensdeckung,@DnO_PersoenlicheDnO,@DnO_SelbstbehaltsdeckungVorstand,@DnO_Maximierung,@Buergschaft_Art,@VersUmfang,@VertrauensschadenVersicherungssumme,@VertrauensschadenMaximierung,@WarenkreditVersicherungssumme,@SelbstbehaltVermoegenschaden,@SelbstbehaltVertrauensschaden,@MaximierungVermoegenschaden, @VID); 
SELECT CAST(SCOPE_IDENTITY() AS int) AS Id";


                // v.VHID holds the new key once InsertDetail returns, and RebuildBetriebsarten
                // below depends on it.
                v.VHID = InsertDetail(SQL, "@VID", v.Id, "@Versicherungssumme", v.Versicherungssumme, "@Personen", v.Personen, "@Jahresumsatz", v.Jahresumsatz, "@Bedingungswerk", v.Bedingungswerk, "@UpdateGarantie", v.UpdateGarantie, "@VersicherungssummeCyber", v.VersicherungssummeCyber, "@SelbstbehaltCyber", v.SelbstbehaltCyber, "@DnO_Versicherungssumme", v.DnOVersicherungssumme, "@DnO_Selbstbehalt", v.DnOSelbstbehalt,
                    "@DnO_Unternehmensdeckung", v.DnOUnternehmensdeckung, "@DnO_PersoenlicheDnO", v.DnOPersoenlicheDnO, "@DnO_SelbstbehaltsdeckungVorstand", v.DnOSelbstbehaltsdeckungVorstand, "@DnO_Maximierung", v.DnOMaximierung, "@Buergschaft_Art", v.BuergschaftArt, "@VersUmfang", v.VersUmfang,
                    "@VertrauensschadenVersicherungssumme", v.VertrauensschadenVersicherungssumme, "@VertrauensschadenMaximierung", v.VertrauensschadenMaximierung, "@WarenkreditVersicherungssumme", v.WarenkreditVersicherungssumme, "@SelbstbehaltVermoegenschaden", v.SelbstbehaltVermoegenschaden, "@SelbstbehaltVertrauensschaden", v.SelbstbehaltVertrauensschaden, "@MaximierungVermoegenschaden", v.MaximierungVermoegenschaden);

                // The table name "versVH" and VHID tell RebuildBetriebsarten which parent row the
                // Betriebsarten belong to. CreateVGV calls the same method with "versWGV", so the
                // first argument tells the two callers apart.
                RebuildBetriebsarten("versVH", v.VHID, v.Betriebsarten);
            }

            /// <summary>
            /// Writes the VersWGV row and its Betriebsarten in the same way as CreateVH, but reads
            /// the identity through ExecuteEx and Convert.ToInt64 instead of InsertDetail.
            /// </summary>
            private void CreateVGV(VGVDto v)
            {
                // Checks the DTO before any row is written.
                ValidateVGV(v);
                // The batch ends with a bare SELECT SCOPE_IDENTITY(), without the int cast used in
                // CreateTV and CreateVH. SQL Server returns that value as a decimal type, which
                // the conversion below turns into a long. WGV_PoliceRef receives the contract Id
                // through @VID.
                const string SQL = @"INSERT INTO VersWGV (WGV_Nutzung, WGV_Objekt,WGV_VS_1914,WGV_Neubauwert,WGV_Bauart,WGV_ObjWert,WGV_GV_Feuer,WGV_GV_Sturm,WGV_GV_LWasser,WGV_GV_Elementar,WGV_GebBewohn,WGV_Berechnungsvorgabe,WGV_Durchgehend_VV,WGV_Vorschaeden_Anzahl,WGV_Vorschaeden_Hoehe,WGV_Baujahr,WGV_qmWohnfl_Keller,WGV_qm_Gesamt,WGV_GebObjArt,WGV_Selbstbeteiligung,WGV_Schwimmbad,WGV_Fussbodenheizung,WGV_Dachform,WGV_Wiederaufforstung,WGV_Mutwillige,WGV_Ableitungsrohre,WGV_Waschmaschinen,WGV_Rauchmelder,WGV_Angebracht,WGV_SchwimmbadNutzflaeche,WGV_Carports,WGV_Garagen,WGV_Sonnenkollektoren,WGV_SonnenkollektorenWert,WGV_Bauaustattung,WGV_Einliegerwohnung,WGV_Keller,WGV_Feuerrohbau,WGV_GeschossAnzahl,WGV_Maengel,WGV_Denkmalschutz,WGV_Leitungswasserschaeden,WGV_VS_Ermittlung,WGV_NG_QM,WGV_NG_Betrag,WGV_LWSchaeden,WGV_JahrDichtigkeit,WGV_VorvertragGekuendigtDurch,WGV_Versicherungssumme, WGV_PoliceRef)
VALUES (@WGV_Nutzung,@WGV_Objekt,@WGV_VS_1914,@WGV_Neubauwert,@WGV_Bauart,@WGV_ObjWert,@WGV_GV_Feuer,@WGV_GV_Sturm,@WGV_GV_LWasser,@WGV_GV_Elementar,@WGV_GebBewohn,@WGV_Berechnungsvorgabe,@WGV_Durchgehend_VV,@WGV_Vorschaeden_Anzahl,@WGV_Vorschaeden_Hoehe,@WGV_Baujahr,@WGV_qmWohnfl_Keller,@WGV_qm_Gesamt,@WGV_GebObjArt,@WGV_Selbstbeteiligung,@WGV_Schwimmbad,@WGV_Fussbodenheizung,@WGV_Dachform,@WGV_Wiederaufforstung,@WGV_Mutwillige,@WGV_Ableitungsrohre,@WGV_Waschmaschinen,@WGV_Rauchmelder,@WGV_Angebracht,@WGV_SchwimmbadNutzflaeche,@WGV_Carports,@WGV_Garagen,@WGV_Sonnenkollektoren,@WGV_SonnenkollektorenWert,@WGV_Bauaustattung,@WGV_Einliegerwohnung,@WGV_Keller,@WGV_Feuerrohbau,@WGV_GeschossAnzahl,@WGV_Maengel,@WGV_Denkmalschutz,@WGV_Leitungswasserschaeden,@WGV_VS_Ermittlung,@WGV_NG_QM,@WGV_NG_Betrag,@WGV_LWSchaeden,@WGV_JahrDichtigkeit,@WGV_VorvertragGekuendigtDurch,@WGV_Versicherungssumme,@VID); SELECT SCOPE_IDENTITY();";

                // Convert.ToInt64 turns the returned identity into a long before it is stored in
                // v.VGVID; for example, a decimal 4711 becomes 4711L. The name/value pairs again
                // follow the placeholder names rather than the column order.
                v.VGVID = Convert.ToInt64(Connection.ExecuteEx(SQL, Transaction, "@VID", v.Id, "@WGV_Nutzung", v.Nutzung, "@WGV_Objekt", v.Objekt, "@WGV_VS_1914", v.VS1914, "@WGV_Neubauwert", v.Neubauwert, "@WGV_Bauart", v.Bauart, "@WGV_ObjWert", v.ObjWert, "@WGV_GV_Feuer", v.GVFeuer, "@WGV_GV_Sturm", v.GVSturm, "@WGV_GV_LWasser", v.GVLWasser, "@WGV_GV_Elementar", v.GVElementar,
               "@WGV_GebBewohn", v.GebBewohn, "@WGV_Berechnungsvorgabe", v.Berechnungsvorgabe, "@WGV_Durchgehend_VV", v.DurchgehendVV, "@WGV_Vorschaeden_Anzahl", v.VorschaedenAnzahl, "@WGV_Vorschaeden_Hoehe", v.VorschaedenHoehe, "@WGV_Baujahr", v.Baujahr, "@WGV_qmWohnfl_Keller", v.qmWohnflKeller, "@WGV_qm_Gesamt", v.qmGesamt, "@WGV_GebObjArt", v.GebObjArt,
               "@WGV_Selbstbeteiligung", v.Selbstbeteiligung, "@WGV_Schwimmbad", v.Schwimmbad, "@WGV_Fussbodenheizung", v.Fussbodenheizung, "@WGV_Dachform", v.Dachform, "@WGV_Wiederaufforstung", v.Wiederaufforstung, "@WGV_Mutwillige", v.Mutwillige, "@WGV_Ableitungsrohre", v.Ableitungsrohre, "@WGV_Waschmaschinen", v.Waschmaschinen, "@WGV_Rauchmelder", v.Rauchmelder, "@WGV_Angebracht", v.Angebracht,
               "@WGV_SchwimmbadNutzflaeche", v.SchwimmbadNutzflaeche, "@WGV_Carports", v.Carports, "@WGV_Garagen", v.Garagen, "@WGV_Sonnenkollektoren", v.Sonnenkollektoren, "@WGV_SonnenkollektorenWert", v.SonnenkollektorenWert, "@WGV_Bauaustattung", v.Bauaustattung, "@WGV_Einliegerwohnung", v.Einliegerwohnung, "@WGV_Keller", v.Keller, "@WGV_Feuerrohbau", v.Feuerrohbau, "@WGV_GeschossAnzahl", v.GeschossAnzahl,
               "@WGV_Maengel", v.Maengel, "@WGV_Denkmalschutz", v.Denkmalschutz, "@WGV_Leitungswasserschaeden", v.Leitungswasserschaeden, "@WGV_VS_Ermittlung", v.VSErmittlung, "@WGV_NG_QM", v.NGQM, "@WGV_NG_Betrag", v.NGBetrag, "@WGV_LWSchaeden", v.LWSchaeden, "@WGV_JahrDichtigkeit", v.JahrDichtigkeit, "@WGV_VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch, "@WGV_Versicherungssumme", v.Versicherungssumme));

                // Uses the v.VGVID just assigned together with "versWGV", so the Betriebsarten
                // rows are keyed to this VersWGV row and not to the contract Id.
                RebuildBetriebsarten("versWGV", v.VGVID, v.Betriebsarten);
            }

            /// <summary>
            /// Writes the VersGUV row with no validation call and no identity read-back.
            /// BeguenstigtID and VerspersonID are stored as plain values taken from the DTO.
            /// </summary>
            private void CreateGUV(GUVDto v)
            {
                // The last column, Vertraege, receives @VID. The other placeholders keep their
                // columns' GUV_ names, so each column and placeholder must stay at the same
                // position in both lists.
                const string SQL = @"INSERT INTO VersGUV (GUV_RueckGew,GUV_BasisInv,GUV_VollInv,GUV_Progression,GUV_Todesfall,GUV_Uebergang,GUV_KosmOp,GUV_SofortLst,GUV_Bergung,GUV_Kur,GUV_KHTG,GUV_Genesung,GUV_KTG,GUV_KTG_Karenz,GUV_Rente,GUV_Erhebliche_Gebrechen,GUV_Rooming_Leistung,GUV_Haushaltshilfegeld,GUV_BeguenstigtID,GUV_VerspersonID,GUV_Insekt,GUV_Kraft,GUV_Gefahrengruppe,GUV_Dynamik,GUV_Beruf,GUV_VorvertragGekuendigtDurch, Vertraege)
VALUES (@GUV_RueckGew,@GUV_BasisInv,@GUV_VollInv,@GUV_Progression,@GUV_Todesfall,@GUV_Uebergang,@GUV_KosmOp,@GUV_SofortLst,@GUV_Bergung,@GUV_Kur,@GUV_KHTG,@GUV_Genesung,@GUV_KTG,@GUV_KTG_Karenz,@GUV_Rente,@GUV_Erhebliche_Gebrechen,@GUV_Rooming_Leistung,@GUV_Haushaltshilfegeld,@GUV_BeguenstigtID,@GUV_VerspersonID,@GUV_Insekt,@GUV_Kraft,@GUV_Gefahrengruppe,@GUV_Dynamik,@GUV_Beruf,@GUV_VorvertragGekuendigtDurch,@VID)";

                // v.Id goes in first as @VID. The remaining pairs map the GUV_ placeholders to DTO
                // properties, and KTGKarenz and VorvertragGekuendigtDurch are passed as they are
                // on the DTO.
                Connection.ExecuteNonQueryEx(SQL, Transaction, "@VID", v.Id, "@GUV_RueckGew", v.RueckGew, "@GUV_BasisInv", v.BasisInv, "@GUV_VollInv", v.VollInv, "@GUV_Progression", v.Progression, "@GUV_Todesfall", v.Todesfall,
                     "@GUV_Uebergang", v.Uebergang, "@GUV_KosmOp", v.KosmOp, "@GUV_SofortLst", v.SofortLst, "@GUV_Bergung", v.Bergung, "@GUV_Kur", v.Kur, "@GUV_KHTG", v.KHTG, "@GUV_Genesung", v.Genesung, "@GUV_KTG", v.KTG, "@GUV_KTG_Karenz", v.KTGKarenz,
                    "@GUV_Rente", v.Rente, "@GUV_Erhebliche_Gebrechen", v.ErheblicheGebrechen, "@GUV_Rooming_Leistung", v.RoomingLeistung, "@GUV_Haushaltshilfegeld", v.Haushaltshilfegeld, "@GUV_BeguenstigtID", v.BeguenstigtID, "@GUV_VersPersonID", v.VerspersonID,
                     "@GUV_Insekt", v.Insekt, "@GUV_Kraft", v.Kraft, "@GUV_Gefahrengruppe", v.Gefahrengruppe, "@GUV_Dynamik", v.Dynamik, "@GUV_Beruf", v.Beruf, "@GUV_VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch);
            }
        }
    }
}
