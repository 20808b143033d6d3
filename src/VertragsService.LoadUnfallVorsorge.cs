/*
 * Loads the detail records for one family of contract types into the shared dtos array: unfall
 * policies from the GUV and PUV tables, statutory pension records from the GRV table, and
 * civil-servant and professional pension records from the Beamtenversorgung and Versorgungswerk
 * tables. Each of the five loaders builds one SELECT whose IN clause is filled from Ids, and runs
 * it through Connection.Fill. It then replaces dtos with a new array sized to the result and maps
 * each row to the matching VertragsDto subtype. The loaders share Ids, Connection and dtos, so
 * whichever one runs last decides what dtos holds.
 */
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta.Vertrag;
using System;

namespace Alnolin.Agenta.DB
{
    public partial class VertragsService : DataService<VertragsDto>, IVertragsService
    {
        private partial class DetailsCreator
        {
            #region -- Service Methods --

            /// <summary>
            /// Builds GUVDto entries for the requested ids, keyed by VID. There is no ORDER BY, so
            /// entries come back in the order the database returns the rows, not the order of Ids.
            /// An id with no GUV row gets no entry. A row's position in dtos therefore says nothing
            /// about which id it belongs to; callers must match entries by their Id.
            /// </summary>
            private void GetGuv() 
            {
                // NULLIF turns a stored -1 into NULL before the value reaches the reader. A
                // BeguenstigtID of -1 then arrives as null through Get<decimal?>, while 42 stays
                // 42. The same applies to VerspersonID. The aliases have to match the keys used in
                // the mapping below, because the row is read by column name.
                var SQLStatement = "SELECT VID, GUVID,RueckGew,BasisInv,VollInv,Progression,Todesfall,Uebergang,KosmOp,SofortLst,Bergung,Kur,KHTG,Genesung,KTG,KTGKarenz,Rente,ErheblicheGebrechen,RoomingLeistung,Haushaltshilfegeld,NULLIF(BeguenstigtID, -1) AS BeguenstigtID,NULLIF(VerspersonID, -1) AS VerspersonID,Insekt,Kraft,Gefahrengruppe,Dynamik,Beruf,VorvertragGekuendigtDurch FROM Fib4Data_Vertrag_GUV WHERE VID IN (" + Ids.Concatenate(",") + ")";
                var dtData = Connection.Fill(SQLStatement);
                // dtos is replaced with a new array of exactly the row count before mapping
                // starts. If a cast in the loop throws, dtos is left holding this partly filled
                // array. An empty result leaves an empty array, not null.
                dtos = new VertragsDto[dtData.Rows.Count];
                for (var i = 0; i < dtData.Rows.Count; i++)
                {
                    var row = dtData.Rows[i];
                    // GUVID is read with a direct cast, so the column must be a non-null int; a
                    // NULL or a wider numeric type throws InvalidCastException. Gefahrengruppe and
                    // Beruf use ToString, so a NULL there becomes an empty string rather than
                    // null. The int? read for VorvertragGekuendigtDurch is cast straight to the
                    // nullable enum: null stays null, and any number is accepted even if the enum
                    // does not define it.
                    dtos[i] = new GUVDto
                    {
                        Id = row.Get<decimal>("VID"),
                        GUVID = (int)row["GUVID"],
                        RueckGew = row.Get<int?>("RueckGew"),
                        BasisInv = row.Get<int?>("BasisInv"),
                        VollInv = row.Get<int?>("VollInv"),
                        Progression = row.Get<int?>("Progression"),
                        Todesfall = row.Get<int?>("Todesfall"),
                        Uebergang = row.Get<int?>("Uebergang"),
                        KosmOp = row.Get<int?>("KosmOp"),
                        SofortLst = row.Get<int?>("SofortLst"),
                        Bergung = row.Get<int?>("Bergung"),
                        Kur = row.Get<int?>("Kur"),
                        KHTG = row.Get<int?>("KHTG"),
                        Genesung = row.Get<int?>("Genesung"),
                        KTG = row.Get<int?>("KTG"),
                        KTGKarenz = row.Get<int?>("KTGKarenz"),
                        Rente = row.Get<int?>("Rente"),
                        ErheblicheGebrechen = row.Get<int?>("ErheblicheGebrechen"),
                        RoomingLeistung = row.Get<int?>("RoomingLeistung"),
                        Haushaltshilfegeld = row.Get<decimal?>("Haushaltshilfegeld"),
                        BeguenstigtID = row.Get<decimal?>("BeguenstigtID"),
                        VerspersonID = row.Get<decimal?>("VerspersonID"),
                        Insekt = row.Get<int?>("Insekt"),
                        Kraft = row.Get<int?>("Kraft"),
                        Gefahrengruppe = row["Gefahrengruppe"].ToString(),
                        Dynamik = row.Get<int?>("Dynamik"),
                        Beruf = row["Beruf"].ToString(),
                        VorvertragGekuendigtDurch = (Shared.VorKuendigung?)row.Get<int?>("VorvertragGekuendigtDurch")
                    };
                }
            }

            /// <summary>
            /// Builds PUVDto entries, keyed by PoliceRef instead of by a VID column. Otherwise it
            /// follows the same pattern as the GUV loader: a full replacement of dtos, result
            /// order, and no entry for an id without a row.
            /// </summary>
            private void GetPuv()
            {
                // PoliceRef is aliased to Vertraege so that the mapping reads the contract id
                // under that name. NULLIF maps -1 to NULL for both BeguenstigtID and VerspersonID.
                var SQLStatement = "SELECT PoliceRef AS Vertraege, PUVID,KTG,Genesung,RueckGew,BasisInv,Progression,Todesfall,Uebergang,KosmOp,SofortLst,Bergung,Kur,KHTG,KTGKarenz,Rente,Berechnungsvorgabe,ErheblicheGebrechen,RoomingLeistung,Haushaltshilfegeld,NULLIF(BeguenstigtID, -1) AS BeguenstigtID,VersNehmerID,LastUpdate,Insekt,Kraft,Gefahrengruppe,NULLIF(VerspersonID, -1) AS VerspersonID,Dynamik,Beruf,VorvertragGekuendigtDurch FROM Fib4Data_Vertrag_PUV WHERE PoliceRef IN (" + Ids.Concatenate(",") + ")";
                var dtData = Connection.Fill(SQLStatement);
                dtos = new VertragsDto[dtData.Rows.Count];
                for (var i = 0; i < dtData.Rows.Count; i++)
                {
                    var row = dtData.Rows[i];
                    // PUVID is cast directly to long, so the column must be a non-null 64-bit
                    // integer or the cast throws. BeguenstigtID is read as long? here but as
                    // decimal? in the GUV loader, so the two DTOs do not share a type for that
                    // field. Berechnungsvorgabe and LastUpdate are filled only for PUV, not for
                    // GUV.
                    dtos[i] = new PUVDto
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        PUVID = (long)row["PUVID"],
                        RueckGew = row.Get<int?>("RueckGew"),
                        BasisInv = row.Get<int?>("BasisInv"),
                        Progression = row.Get<int?>("Progression"),
                        Todesfall = row.Get<int?>("Todesfall"),
                        Uebergang = row.Get<int?>("Uebergang"),
                        KosmOp = row.Get<int?>("KosmOp"),
                        SofortLst = row.Get<int?>("SofortLst"),
                        Bergung = row.Get<int?>("Bergung"),
                        Kur = row.Get<int?>("Kur"),
                        KHTG = row.Get<int?>("KHTG"),
                        KTG = row.Get<int?>("KTG"),
                        KTGKarenz = row.Get<int?>("KTGKarenz"),
                        Genesung = row.Get<int?>("Genesung"),
                        Rente = row.Get<int?>("Rente"),
                        Berechnungsvorgabe = row.Get<int?>("Berechnungsvorgabe"),
                        ErheblicheGebrechen = row.Get<int?>("ErheblicheGebrechen"),
                        RoomingLeistung = row.Get<int?>("RoomingLeistung"),
                        Haushaltshilfegeld = row.Get<decimal?>("Haushaltshilfegeld"),
                        BeguenstigtID = row.Get<long?>("BeguenstigtID"),
                        LastUpdate = row.Get<DateTime?>("LastUpdate"),
                        Insekt = row.Get<int?>("Insekt"),
                        Kraft = row.Get<int?>("Kraft"),
                        Gefahrengruppe = row["Gefahrengruppe"].ToString(),
                        VerspersonID = row.Get<decimal?>("VerspersonID"),
                        Dynamik = row.Get<int?>("Dynamik"),
                        Beruf = row["Beruf"].ToString(),
                        VorvertragGekuendigtDurch = (Shared.VorKuendigung?)row.Get<int?>("VorvertragGekuendigtDurch")
                    };
                }
            }

            /// <summary>
            /// Builds GRVDto entries, where Ids is matched against GRVID itself. The record id and
            /// the person reference (Person into VNID) both come from this one row.
            /// </summary>
            private void GetGrv()
            {
                // The aliases rename RAEntgeltPunkte to RAEntgeltpunkte and Rentenanpasssungssatz
                // to Rentenanpasssungssatz1 so that the names match what the mapping asks for.
                // Renaming a column in the table or in the SELECT without updating the mapping
                // breaks the lookup by name.
                var SQLStatement = "SELECT GRVID,Art,RADatumVon,DatumBis,Rente,PersonArt,LastUpdate,Person,EUBUWartezeit,Steigerung,Rentenart,RAEntgeltPunkte AS RAEntgeltpunkte,EinzahlungBis,RABemerkung,Username,Updatedatum,DatumVon,VolleErwerbsminderungsrente,HalbeErwerbsminderungsrente,RentenKuenftig,RentenErreicht,Rentenwert,Rentenanpasssungssatz AS Rentenanpasssungssatz1,Rentenanpasssungsbetrag1,Rentenanpasssungssatz2,Rentenanpasssungsbetrag2,Entgeltpunkte,KleineWitwenrente,GrosseWitwenrente,EMBUWartezeiterfuellt,EinzahlungenBis,Halbwaisenrente,Vollwaisenrente FROM Fib4Data_Vertrag_GRV WHERE GRVID IN (" + Ids.Concatenate(",") + ")";
                var dtData = Connection.Fill(SQLStatement);
                dtos = new VertragsDto[dtData.Rows.Count];
                for (var i = 0; i < dtData.Rows.Count; i++)
                {
                    var row = dtData.Rows[i];

                    // Most money and date fields are nullable reads here, so NULL columns are
                    // tolerated. DatumVon, EMBUWartezeiterfuellt, EinzahlungenBis, Rentenart and
                    // RABemerkung are taken as text through ToString, so NULL becomes an empty
                    // string.
                    dtos[i] = new GRVDto
                    {
                        Id = row.Get<decimal>("GRVID"),
                        VNID = row.Get<decimal>("Person"),
                        Art = row.Get<int?>("Art"),
                        RADatumVon = row.Get<DateTime?>("RADatumVon"),
                        DatumBis = row.Get<DateTime?>("DatumBis"),
                        Rente = row.Get<decimal?>("Rente"),
                        PersonArt = row.Get<int?>("PersonArt"),
                        LastUpdate = row.Get<DateTime?>("LastUpdate"),
                        EUBUWartezeit = row.Get<int?>("EUBUWartezeit"),
                        Steigerung = row.Get<decimal?>("Steigerung"),
                        Rentenart = row["Rentenart"].ToString(),
                        RAEntgeltpunkte = row.Get<decimal?>("RAEntgeltpunkte"),
                        EinzahlungBis = row.Get<DateTime?>("EinzahlungBis"),
                        RABemerkung = row["RABemerkung"].ToString(),
                        DatumVon = row["DatumVon"].ToString(),
                        VolleErwerbsminderungsrente = row.Get<decimal?>("VolleErwerbsminderungsrente"),
                        HalbeErwerbsminderungsrente = row.Get<decimal?>("HalbeErwerbsminderungsrente"),
                        RentenKuenftig = row.Get<decimal?>("RentenKuenftig"),
                        RentenErreicht = row.Get<decimal?>("RentenErreicht"),
                        Rentenwert = row.Get<decimal?>("Rentenwert"),
                        Rentenanpasssungssatz1 = row.Get<decimal?>("Rentenanpasssungssatz1"),
                        Rentenanpasssungsbetrag1 = row.Get<decimal?>("Rentenanpasssungsbetrag1"),
                        Rentenanpasssungssatz2 = row.Get<decimal?>("Rentenanpasssungssatz2"),
                        Rentenanpasssungsbetrag2 = row.Get<decimal?>("Rentenanpasssungsbetrag2"),
                        Entgeltpunkte = row.Get<decimal?>("Entgeltpunkte"),
                        KleineWitwenrente = row.Get<decimal?>("KleineWitwenrente"),
                        GrosseWitwenrente = row.Get<decimal?>("GrosseWitwenrente"),
                        EMBUWartezeiterfuellt = row["EMBUWartezeiterfuellt"].ToString(),
                        EinzahlungenBis = row["EinzahlungenBis"].ToString(),
                        Halbwaisenrente = row.Get<decimal?>("Halbwaisenrente"),
                        Vollwaisenrente = row.Get<decimal?>("Vollwaisenrente")
                    };
                }
            }

            /// <summary>
            /// Builds BeamtenversorgungDto entries from the Beamtenversorgung table, matching Ids
            /// against its ID column.
            /// </summary>
            private void GetBeamtenversorgung()
            {
                // ID is aliased to Vertraege so the id is read under the same name as in the PUV
                // and Versorgungswerk loaders. PO_Bemerkung is aliased to POBemerkung.
                var SQLStatement = "SELECT ID AS Vertraege, Person,Laufbahn,Besoldungsalter,Altersgrenze,Besoldungsordnung,Besoldungsgruppe,Dienstaltersstufe,Familienzuschlag,RuhegehaltsZulage,Ueberleitungszulage,NichtRuheZulagen,RuhegehaltMonatlich,RuhegehaltMonatlichSoll,JahreVollzeit,JahreTeilzeit,JahreTeilzeitSatz,JahreVollzeitSoll,JahreTeilzeitSoll,JahreTeilzeitSatzSoll,Bezugsanspruch,PO_Bemerkung AS POBemerkung FROM Beamtenversorgung WHERE ID IN (" + Ids.Concatenate(",") + ")";
                var dtData = Connection.Fill(SQLStatement);
                dtos = new VertragsDto[dtData.Rows.Count];
                for (var i = 0; i < dtData.Rows.Count; i++)
                {
                    var row = dtData.Rows[i];
                    // Every numeric field uses a direct (decimal) cast. A NULL in any of these
                    // columns, or a column whose type does not box as decimal, throws and stops
                    // the whole load. Only Laufbahn, Besoldungsordnung and POBemerkung are
                    // NULL-tolerant, through ToString.
                    dtos[i] = new BeamtenversorgungDto
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        Person = (decimal)row["Person"],
                        Laufbahn = row["Laufbahn"].ToString(),
                        Besoldungsalter = (decimal)row["Besoldungsalter"],
                        Altersgrenze = (decimal)row["Altersgrenze"],
                        Besoldungsordnung = row["Besoldungsordnung"].ToString(),
                        Besoldungsgruppe = (decimal)row["Besoldungsgruppe"],
                        Dienstaltersstufe = (decimal)row["Dienstaltersstufe"],
                        Familienzuschlag = (decimal)row["Familienzuschlag"],
                        RuhegehaltsZulage = (decimal)row["RuhegehaltsZulage"],
                        Ueberleitungszulage = (decimal)row["Ueberleitungszulage"],
                        NichtRuheZulagen = (decimal)row["NichtRuheZulagen"],
                        RuhegehaltMonatlich = (decimal)row["RuhegehaltMonatlich"],
                        RuhegehaltMonatlichSoll = (decimal)row["RuhegehaltMonatlichSoll"],
                        JahreVollzeit = (decimal)row["JahreVollzeit"],
                        JahreTeilzeit = (decimal)row["JahreTeilzeit"],
                        JahreTeilzeitSatz = (decimal)row["JahreTeilzeitSatz"],
                        JahreVollzeitSoll = (decimal)row["JahreVollzeitSoll"],
                        JahreTeilzeitSoll = (decimal)row["JahreTeilzeitSoll"],
                        JahreTeilzeitSatzSoll = (decimal)row["JahreTeilzeitSatzSoll"],
                        Bezugsanspruch = (decimal)row["Bezugsanspruch"],
                        POBemerkung = row["POBemerkung"].ToString()
                    };
                }
            }

            /// <summary>
            /// Builds VersorgungswerkDto entries, matching Ids against VersorgungswerkID, which is
            /// aliased to Vertraege for the id.
            /// </summary>
            private void GetVersorgungswerk()
            {
                var SQLStatement = "SELECT VersorgungswerkID AS Vertraege, Nummer,Person,Versorgungswerke,Art,Monatsrente,AbDatum,BisDatum,Beitrag,Arbeitnehmerbeitrag,Arbeitgeberbeitrag,AnteilNachgelagertSteuer,VolleErwerbsminderungsrente,HalbeErwerbsminderungsrente,KleineWitwenrente,GrosseWitwenrente,Halbwaisenrente,Vollwaisenrente,Bemerkung,POBemerkung,Memo,Username,Updatedatum FROM Fib4Data_Vertrag_Versorgungswerk WHERE VersorgungswerkID IN (" + Ids.Concatenate(",") + ") ";
                var dtData = Connection.Fill(SQLStatement);
                dtos = new VertragsDto[dtData.Rows.Count];
                for (var i = 0; i < dtData.Rows.Count; i++)
                {
                    var row = dtData.Rows[i];
                    // AbDatum and BisDatum are cast directly to DateTime, and all amounts are cast
                    // to decimal. Each of these columns must therefore be non-null for every row,
                    // or the cast throws and dtos keeps only the rows mapped so far. Nummer, Art,
                    // Bemerkung, POBemerkung and Memo read NULL as an empty string.
                    dtos[i] = new VersorgungswerkDto
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        Nummer = row["Nummer"].ToString(),
                        Person = (decimal)row["Person"],
                        Versorgungswerke = (decimal)row["Versorgungswerke"],
                        Art = row["Art"].ToString(),
                        Monatsrente = (decimal)row["Monatsrente"],
                        AbDatum = (DateTime)row["AbDatum"],
                        BisDatum = (DateTime)row["BisDatum"],
                        Beitrag = (decimal)row["Beitrag"],
                        Arbeitnehmerbeitrag = (decimal)row["Arbeitnehmerbeitrag"],
                        Arbeitgeberbeitrag = (decimal)row["Arbeitgeberbeitrag"],
                        AnteilNachgelagertSteuer = (decimal)row["AnteilNachgelagertSteuer"],
                        VolleErwerbsminderungsrente = (decimal)row["VolleErwerbsminderungsrente"],
                        HalbeErwerbsminderungsrente = (decimal)row["HalbeErwerbsminderungsrente"],
                        KleineWitwenrente = (decimal)row["KleineWitwenrente"],
                        GrosseWitwenrente = (decimal)row["GrosseWitwenrente"],
                        Halbwaisenrente = (decimal)row["Halbwaisenrente"],
                        Vollwaisenrente = (decimal)row["Vollwaisenrente"],
                        Bemerkung = row["Bemerkung"].ToString(),
                        POBemerkung = row["POBemerkung"].ToString(),
                        Memo = row["Memo"].ToString()
                    };
                }
            }
            #endregion
        }
    }
}
