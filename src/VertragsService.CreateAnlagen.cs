/*
 * Writes the type-specific detail rows of a contract, with one Create method per DTO type. Each
 * method inserts into its own table, using the DTO's Id as the link to the contract, and runs on
 * the Connection and Transaction shared by DetailsCreator, so all of a contract's inserts join the
 * caller's transaction. Most methods validate first and write only if validation does not throw.
 * CreateGKV and the methods that write VersKV skip validation. Some methods also touch VersAnlagen
 * with the DTO's Fristigkeit, either through RebuildVersAnlagen or by a direct insert, and
 * CreateDEP writes the generated position keys back into the DTO.
 */
using System;
using BJ.DB;
using Microsoft.Data.SqlClient;
using Alnolin.Agenta;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<Alnolin.Agenta.Vertrag.VertragsDto>, IVertragsService
{
    private partial class DetailsCreator
    {
        private void CreateMO(MODto v)
        {
            // ValidateMO runs before the insert, so if it throws, this call writes nothing to
            // VersKFZ.
            ValidateMO(v);
            string query = "INSERT INTO VersKFZ (KFZ_HP_Deckung,KFZ_Kaskoart,KFZ_TK_SB,KFZ_SF_Sondereinstufung,KFZ_HP_SF,KFZ_KASKO_SF,KFZ_VK_SB,KFZ_Typ,KFZ_Fahrzeugidentnummer,KFZ_HSN,KFZ_Kennzeichenart,KFZ_TSN,KFZ_Kennz, KFZ_PoliceRef)VALUES (@KFZ_HP_Deckung,@KFZ_Kaskoart,@KFZ_TK_SB,@KFZ_SF_Sondereinstufung,@KFZ_HP_SF,@KFZ_KASKO_SF,@KFZ_VK_SB,@KFZ_Typ,@KFZ_Fahrzeugidentnummer,@KFZ_HSN,@KFZ_Kennzeichenart,@KFZ_TSN,@KFZ_Kennz,@VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@KFZ_HP_Deckung", v.HPDeckung, "@KFZ_Kaskoart", v.Kaskoart, "@KFZ_TK_SB", v.TKSB, "@KFZ_SF_Sondereinstufung", v.SFSondereinstufung, "@KFZ_HP_SF", v.HPSF, "@KFZ_KASKO_SF", v.KaskoSF, "@KFZ_VK_SB", v.VKSB, "@KFZ_Typ", v.Typ, "@KFZ_Fahrzeugidentnummer", v.Fahrzeugidentnummer, "@KFZ_HSN", v.HSN, "@KFZ_Kennzeichenart", v.Kennzeichenart, "@KFZ_TSN", v.TSN, "@KFZ_Kennz", v.Kennz);
        }

        /// <summary>
        /// Stores VPID in Person and the contract Id in GV_KV_PoliceRef, with no validation step
        /// before the write.
        /// </summary>
        private void CreateGKV(GKVDto v)
        {
            string query = "INSERT INTO VersGKV (Person,GV_KV_Fam,GV_KV_Btr,GV_PV_Btr,GV_PV_BtrAn,GV_KV_Wahltarif,GV_KV_LFZ,GV_PV_Satz,GV_KV_PoliceRef)VALUES (@Person, @GV_KV_Fam, @GV_KV_Btr, @GV_PV_Btr, @GV_PV_BtrAn, @GV_KV_Wahltarif, @GV_KV_LFZ, @GV_PV_Satz, @VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@Person", v.VPID, "@GV_KV_Fam", v.Familienversichert, "@GV_KV_Btr", v.KVBeitrag, "@GV_PV_Satz", v.PVSatz, "@GV_PV_Btr", v.PVBeitrag, "@GV_PV_BtrAn", v.BeitragAN, "@GV_KV_Wahltarif", v.Wahltarif, "@GV_KV_LFZ", v.LFZ);
        }

        /// <summary>
        /// Writes only the person and the contract reference to VersKV. CreateKVZ, CreateKVB,
        /// CreateKPZ and CreateKVA run the same statement, so inside VersKV their rows have no
        /// column that tells these types apart.
        /// </summary>
        private void CreateKVV(KVVDto v)
        {
            string query = "INSERT INTO VersKV (KV_VerspersonID, KV_PoliceRef)VALUES (@KV_VerspersonID, @VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@KV_VerspersonID", v.VPID);
        }

        /// <summary>
        /// This is the same two-column VersKV insert as CreateKVV. A change to the VersKV link
        /// columns has to be repeated in each of these copies.
        /// </summary>
        private void CreateKVZ(KVZDto v)
        {
            string query = "INSERT INTO VersKV (KV_VerspersonID, KV_PoliceRef) VALUES (@KV_VerspersonID, @VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@KV_VerspersonID", v.VPID);
        }

        private void CreateKVB(KVBDto v)
        {
            string query = "INSERT INTO VersKV (KV_VerspersonID, KV_PoliceRef) VALUES (@KV_VerspersonID, @VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@KV_VerspersonID", v.VPID);
        }

        private void CreateKPZ(KPZDto v)
        {
            string query = "INSERT INTO VersKV (KV_VerspersonID, KV_PoliceRef) VALUES (@KV_VerspersonID, @VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@KV_VerspersonID", v.VPID);
        }

        /// <summary>
        /// Shares VersKV with the plain KV methods but also fills the Ambulant through Zusatz
        /// columns from the DTO. Rows of the other KV types leave those columns unset.
        /// </summary>
        private void CreateKVP(KVPDto v)
        {
            string query = "INSERT INTO VersKV (KV_VerspersonID, KV_Ambulant, KV_Stationaer, KV_Dental, KV_Kur,KV_KT, KV_KHT, KV_Zusatz, KV_PoliceRef)VALUES (@KV_VerspersonID, @KV_Ambulant, @KV_Stationaer, @KV_Dental, @KV_Kur, @KV_KT, @KV_KHT, @KV_Zusatz, @VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@KV_VerspersonID", v.VPID, "@KV_Ambulant", v.Ambulant, "@KV_Stationaer", v.Stationaer, "@KV_Dental", v.Dental, "@KV_Kur", v.Kur, "@KV_KT", v.KT, "@KV_KHT", v.KHT, "@KV_Zusatz", v.Zusatz);
        }

        private void CreateKVA(KVADto v)
        {
            string query = "INSERT INTO VersKV (KV_VerspersonID, KV_PoliceRef) VALUES (@KV_VerspersonID, @VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@KV_VerspersonID", v.VPID);
        }

        /// <summary>
        /// Validates, checks who is named for the death benefit, inserts the VersLV row and then
        /// hands the Fonds data to UpdateFLVZusaetze. The VersLV insert must come first so the
        /// follow-up call works against a contract that already has its main row.
        /// </summary>
        private void CreateFLV(FLVDto v)
        {
            ValidateFLV(v);
            // The HasValue test matters because lifted equality on two nulls is true: without it,
            // a contract with neither an insured person nor a death beneficiary would be rejected.
            // With Versperson 5 and BeguenstigtTod 5 the exception is thrown. With Versperson 5
            // and BeguenstigtTod 7, or with both null, the insert goes ahead.
            if (v.Versperson.HasValue && v.Versperson == v.BeguenstigtTod)
            {
                throw new ValidationException("Todesfallbezug", "Die versicherte Person darf nicht im Todesfall begünstigt sein.");
            }
            string query = "INSERT INTO VersLV (LV_TFSumme,LV_Foerderungsart,LV_VersPerson,LV_RenteBegin, LV_Dynamik,LV_GesRente,LV_AblaufLst,LV_RueckKauf,LV_BUZ,LV_BeitragBis, LV_FondsTyp,LV_RueckKaufDatum,LV_BeginnZahlung,LV_Rendite,LV_FondsName,LV_UZV,LV_Verwendungszweck, LV_BUZ_Rente, LV_BUZ_Bfrei, LV_BUZ_Risiko, LV_BUZ_Beitragsanteil, LV_BUZ_Vers, LV_BUZ_Lst, LV_BeguenstigtLeben, LV_BeguenstigtTod, LV_PoliceRef) VALUES (@LV_TFSumme, @LV_Foerderungsart, @LV_VersPerson, @LV_RenteBegin, @LV_Dynamik, @LV_GesRente, @LV_AblaufLst, @LV_RueckKauf, @LV_BUZ, @LV_BeitragBis, @LV_FondsTyp, @LV_RueckKaufDatum, @LV_BeginnZahlung, @LV_Rendite, @LV_FondsName, @LV_UZV, @LV_Verwendungszweck, @LV_BUZ_Rente, @LV_BUZ_Bfrei, @LV_BUZ_Risiko, @LV_BUZ_Beitragsanteil, @LV_BUZ_Vers, @LV_BUZ_Lst, @BeguenstigtLeben, @BeguenstigtTod, @VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@BeguenstigtLeben", v.BeguenstigtLeben, "@BeguenstigtTod", v.BeguenstigtTod, "@LV_Foerderungsart", v.Foerderungsart, "@LV_TFSumme", v.TFSumme, "@LV_Versperson", v.Versperson, "@LV_RenteBegin", v.RenteBegin, "@LV_Dynamik", v.Dynamik, "@LV_GesRente", v.GesRente, "@LV_AblaufLst", v.AblaufLst, "@LV_RueckKauf", v.RueckKauf, "@LV_BeitragBis", v.BeitragBis, "@LV_FondsTyp", v.FondsTyp, "@LV_RueckKaufDatum", v.RueckKaufDatum, "@LV_BeginnZahlung", v.BeginnZahlung, "@LV_Rendite", v.Rendite, "@LV_FondsName", v.FondsName, "@LV_Verwendungszweck", v.Verwendungszweck, "@LV_UZV", v.UZV, "@LV_BUZ", v.BUZ, "@LV_BUZ_Rente", v.BUZ_Rente, "@LV_BUZ_Bfrei", v.BUZ_Beitragsbefreiung, "@LV_BUZ_Risiko", v.BUZ_Risikozuschlag, "@LV_BUZ_Beitragsanteil", v.BUZ_Beitragsanteil, "@LV_BUZ_Vers", v.BUZ_Risikozeit, "@LV_BUZ_Lst", v.BUZ_Leistungszeit);
            // Gets the same Transaction and contract Id as the insert above, so its writes take
            // part in the same unit of work.
            UpdateFLVZusaetze(Transaction, v.Id, v.Fonds);
        }

        /// <summary>
        /// SparteInvestment gets an explicit ID from Util.NewId, while v.Id goes into the Vertraege
        /// column as the contract link. After the insert, the VersAnlagen data is rebuilt with the
        /// DTO's Fristigkeit.
        /// </summary>
        private void CreateFonds(FondsDto v)
        {
            ValidateFonds(v);
            // The new key is fetched on the same Connection and Transaction as the INSERT that
            // uses it, so the lookup and the write belong to one unit of work.
            decimal nextId = Util.NewId(Connection, Transaction, "SparteInvestment", "ID");
            string query = "INSERT INTO SparteInvestment (ID, Vertragsnummer, Ausgabeauf, AnteilPreis, Gesellschaften, Anlageart,Riester,VWL,BeitragBis,WKN,ISIN,AnlAktDatum,AnlAktwert,Kontokosten,Verwendungszweck,AnzAnteile,Kaufkurs,Zinssatz, Vertraege)VALUES (@ID, @Vertragsnummer, @Ausgabeauf, @AnteilPreis, @Gesellschaften, @Anlageart, @Riester, @VWL, @BeitragBis, @WKN, @ISIN, @AnlAktDatum, @AnlAktwert, @Kontokosten, @Verwendungszweck, @AnzAnteile, @Kaufkurs, @Zinssatz, @VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@ID", nextId, "@VID", v.Id, "@Vertragsnummer", v.Vertragsnummer, "@AnteilPreis", v.AnteilPreis, "@Gesellschaften", v.Gesellschaften, "@Anlageart", v.Anlageart, "@Riester", v.Riester, "@Ausgabeauf", v.Ausgabeauf, "@VWL", v.VWL, "@BeitragBis", v.BeitragBis, "@WKN", v.WKN, "@ISIN", v.ISIN, "@AnlAktDatum", v.AnlAktDatum, "@AnlAktwert", v.AnlAktWert, "@Kontokosten", v.Kontokosten, "@Verwendungszweck", v.Verwendungszweck, "@AnzAnteile", v.AnzAnteile, "@Kaufkurs", v.Kaufkurs, "@Zinssatz", v.Zinssatz);
            // Runs only after the SparteInvestment row exists, using the contract Id and the term
            // value taken from this DTO.
            RebuildVersAnlagen(v.Id, v.Fristigkeit);
        }

        /// <summary>
        /// Validates and inserts one Verbindlichkeit row linked through VK_VPRef. CreateFIZ writes
        /// the same loan columns but also sets VK_AnalyseId.
        /// </summary>
        private void CreateBSD(BSDDto v)
        {
            ValidateBSD(v);
            string query = "INSERT INTO Verbindlichkeit (VK_VPRef, VK_Auszahlung,VK_KreditSumme,VK_Nominal,VK_ZinsFest,VK_TilgSatz,VK_TilgBeginn,VK_TilgPauseVon,VK_TilgPauseBis,VK_Auszahlungssumme,VK_Zinssatz,VK_ZinsFestZeit,VK_Zum,VK_TilgVerrechnung,VK_Restschuld,VK_DisagioTyp,VK_Verwendung,VK_KostenKontoSonstige,VK_KostenKonto,VK_Disagio, VK_Raten_pa)VALUES (@VID, @Auszahlung, @KreditSumme, @Nominal, @ZinsFest, @TilgSatz,@TilgBeginn,@TilgPauseVon,@TilgPauseBis,@Auszahlungssumme, @Zinssatz,@ZinsFestZeit,@Zum,@TilgVerrechnung,@Restschuld,@DisagioTyp,@Verwendung,@KostenKontoSonstige,@KostenKonto,@Disagio, @RatenPa)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@Auszahlung", v.Auszahlung, "@KreditSumme", v.KreditSumme, "@Nominal", v.Nominal, "@ZinsFest", v.ZinsFest, "@TilgSatz", v.TilgSatz, "@TilgBeginn", v.TilgBeginn, "@TilgPauseVon", v.TilgPauseVon, "@TilgPauseBis", v.TilgPauseBis, "@Auszahlungssumme", v.Auszahlungssumme, "@Zinssatz", v.Zinssatz, "@ZinsFestZeit", v.ZinsFestZeit, "@Zum", v.Zum, "@TilgVerrechnung", v.TilgVerrechnung, "@Restschuld", v.Restschuld, "@DisagioTyp", v.DisagioTyp, "@Verwendung", v.Verwendung, "@KostenKontoSonstige", v.KostenKontoSonstige, "@KostenKonto", v.KostenKonto, "@Disagio", v.Disagio, "@RatenPa", v.RatenPa);
        }

        /// <summary>
        /// Validates, inserts a VermAnlagen row linked through VA_VPRef, then rebuilds VersAnlagen
        /// with the DTO's Fristigkeit. CreateZinsprodukt writes to the same table with a different
        /// column set.
        /// </summary>
        private void CreateBSV(BSVDto v)
        {
            ValidateBSV(v);
            string query = "INSERT INTO VermAnlagen(VA_VPRef, VA_SparZiel,VA_Baupraemie,VA_Zinssatz,VA_MinSparLeistung,VA_AktWert,VA_Zuteilung,VA_KostenKonto,VA_Verwendungszweck,VA_Darlehnzins,VA_VWL,VA_AktWertper,VA_KostenAbschl,VA_KostenSonst)VALUES(@VID, @SparZiel,@Baupraemie,@Zinssatz,@MinSparLeistung,@AktWert,@Zuteilung,@KostenKonto,@Verwendungszweck,@Darlehnzins,@VWL,@AktWertper,@KostenAbschl,@KostenSonst)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@SparZiel", v.SparZiel, "@Baupraemie", v.Baupraemie, "@Zinssatz", v.Zinssatz, "@MinSparLeistung", v.MinSparLeistung, "@AktWert", v.AktWert, "@Zuteilung", v.Zuteilung, "@KostenKonto", v.KostenKonto, "@Verwendungszweck", v.Verwendungszweck, "@Darlehnzins", v.Darlehnzins, "@VWL", v.VWL, "@AktWertper", v.AktWertper, "@KostenAbschl", v.KostenAbschl, "@KostenSonst", v.KostenSonst);
            RebuildVersAnlagen(v.Id, v.Fristigkeit);
        }

        /// <summary>
        /// Validates, then makes two inserts in order: the versbet row keyed by Vertraege, then a
        /// VersAnlagen row holding the term. Both use the shared Transaction.
        /// </summary>
        private void CreateBET(BETDto v)
        {
            ValidateBET(v);
            string query = "INSERT INTO versbet (vertraege, Verwendungszweck, Steuerfrei, SonstVerw, Rentenauszahlung) VALUES (@vertraege, @Verwendungszweck, @Steuerfrei, @SonstVerw, @Rentenauszahlung)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@vertraege", v.Id, "@Verwendungszweck", v.Verwendungszweck, "@Steuerfrei", v.Steuerfrei, "@SonstVerw", v.SonstVerw, "@Rentenauszahlung", v.Rentenauszahlung);
            // The query variable is reused for a direct VersAnlagen insert instead of a call to
            // RebuildVersAnlagen, so exactly one row with this contract Id and Fristigkeit is
            // added here.
            query = "INSERT INTO VersAnlagen (Vertraege, Fristigkeit) VALUES (@VID, @F)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@F", v.Fristigkeit);
        }

        /// <summary>
        /// Validates, rebuilds VersAnlagen, inserts the versDEP depot row and then one
        /// DEP_Positionen row per position, assigning each position its new database key.
        /// </summary>
        private void CreateDEP(DEPDto v)
        {
            ValidateDEP(v);
            // Unlike CreateFonds and CreateBSV, the VersAnlagen rebuild here runs before the depot
            // row is inserted.
            RebuildVersAnlagen(v.Id, v.Fristigkeit);
            string query = "INSERT INTO versDEP (Vertraege,VN2,Ausgabeaufschlag,Rendite,Verwendungszweck,SonstVerw,Auszahlungsplan_LiquiBis,Auszahlungsplan_LiquiVon,Lfd_Beitrag,Lfd_Zahlweise) VALUES (@VID,@VN2,@Ausgabeaufschlag,@Rendite,@Verwendungszweck,@SonstVerw,@LiquiBis,@LiquiVon,@Lfd_Beitrag,@Lfd_Zahlweise)";
            // UNDEFINED and Unbekannt are stored as NULL, which the reader gives back as Unbekannt.
            // Any other Zahlweisen value is stored as the single character its numeric value casts
            // to, so the enum values must stay valid character codes for the column.
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@VN2", v.VN2, "@Ausgabeaufschlag", v.Ausgabeaufschlag, "@Rendite", v.Rendite, "@Verwendungszweck", v.Verwendungszweck, "@SonstVerw", v.SonstVerw, "@LiquiBis", v.Auszahlungsplan_LiquiBis, "@LiquiVon", v.Auszahlungsplan_LiquiVon, "@Lfd_Beitrag", v.Lfd_Beitrag, "@Lfd_Zahlweise", (v.Lfd_Zahlweise is Zahlweisen.UNDEFINED or Zahlweisen.Unbekannt) ? null : ((char)v.Lfd_Zahlweise).ToString());
            // Each statement is a two-part batch: the INSERT is followed by SELECT
            // SCOPE_IDENTITY(), so ExecuteEx returns the identity produced by this insert.
            // Updatedatum comes from the server clock, not from the DTO.
            query = "INSERT INTO DEP_Positionen (Vertraege, WKN, ISIN, Name, Anteile, Anteilspreis, Waehrung, Wert, WertDatum, Updatedatum, Username)VALUES (@VID, @WKN, @ISIN, @Name, @Anteile, @Anteilspreis, @Waehrung, @Wert, @WertDatum, CURRENT_TIMESTAMP, @Username); SELECT SCOPE_IDENTITY()";
            // A null list ends the method after the depot row is written. An empty list reaches
            // the loop and inserts no positions.
            if (v.DepPositionen == null)
            {
                return;
            }
            foreach (DepPosition p in v.DepPositionen)
            {
                // Convert.ToInt32 turns the returned identity into the position's ID, so after the
                // loop the caller's DepPosition objects carry their database keys. The Username
                // field of the creator is stored on every row.
                p.ID = Convert.ToInt32(Connection.ExecuteEx(query, Transaction, "@VID", v.Id, "@WKN", p.WKN, "@ISIN", p.ISIN, "@Name", p.Name, "@Anteile", p.Anteile, "@Anteilspreis", p.Anteilspreis, "@Waehrung", p.Waehrung, "@Wert", p.Wert, "@WertDatum", p.WertDatum, "@Username", Username));
            }
        }

        /// <summary>
        /// Checks both dates, each labelled with its field name for error reporting, then writes
        /// one VersVM row linked through VM_PoliceRef.
        /// </summary>
        private void CreateDVM(DVMDto v)
        {
            ValidateVertragsdatum(v.Datenverwendung, "Datenverwendung");
            ValidateVertragsdatum(v.Kommunikation, "Kommunikation");
            string query = "INSERT INTO VersVM (VM_PoliceRef, VM_Datenverwendung,VM_Kommunikation) VALUES(@VM_PoliceRef, @Datenverwendung, @Kommunikation)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VM_PoliceRef", v.Id, "@Datenverwendung", v.Datenverwendung, "@Kommunikation", v.Kommunikation);
        }

        /// <summary>
        /// Validates and inserts a Verbindlichkeit row with the same loan columns as CreateBSD.
        /// Here v.Id is bound to VK_AnalyseId as well as to VK_VPRef.
        /// </summary>
        private void CreateFIZ(FIZDto v)
        {
            ValidateFIZ(v);
            string query = "INSERT INTO Verbindlichkeit (VK_AnalyseId, VK_Auszahlung, VK_KreditSumme, VK_Nominal, VK_ZinsFest, VK_TilgSatz, VK_TilgBeginn, VK_TilgPauseVon, VK_TilgPauseBis, VK_Auszahlungssumme, VK_Zinssatz, VK_ZinsFestZeit, VK_Zum, VK_TilgVerrechnung, VK_Restschuld, VK_DisagioTyp, VK_Verwendung, VK_KostenKontoSonstige, VK_KostenKonto, VK_Disagio, VK_Raten_pa, VK_VPRef) VALUES (@VK_AnalyseId, @Auszahlung, @KreditSumme, @Nominal, @ZinsFest, @TilgSatz, @TilgBeginn, @TilgPauseVon, @TilgPauseBis, @Auszahlungssumme, @Zinssatz, @ZinsFestZeit, @Zum, @TilgVerrechnung, @Restschuld, @DisagioTyp, @Verwendung, @KostenKontoSonstige, @KostenKonto, @Disagio, @RatenPa, @VID)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VK_AnalyseId", v.Id, "@Auszahlung", v.Auszahlung, "@KreditSumme", v.KreditSumme, "@Nominal", v.Nominal, "@ZinsFest", v.ZinsFest, "@TilgSatz", v.TilgSatz, "@TilgBeginn", v.TilgBeginn, "@TilgPauseVon", v.TilgPauseVon, "@TilgPauseBis", v.TilgPauseBis, "@Auszahlungssumme", v.Auszahlungssumme, "@Zinssatz", v.Zinssatz, "@ZinsFestZeit", v.ZinsFestZeit, "@Zum", v.Zum, "@TilgVerrechnung", v.TilgVerrechnung, "@Restschuld", v.Restschuld, "@DisagioTyp", v.DisagioTyp, "@Verwendung", v.Verwendung, "@KostenKontoSonstige", v.KostenKontoSonstige, "@KostenKonto", v.KostenKonto, "@Disagio", v.Disagio, "@RatenPa", v.RatenPa, "@VID", v.Id);
        }

        /// <summary>
        /// Validates, inserts the VermAnlagen row for the interest product, then adds a VersAnlagen
        /// row with the DTO's Fristigkeit. Both inserts run on the same Transaction.
        /// </summary>
        private void CreateZinsprodukt(ZinsprodukteDto v)
        {
            ValidateZinsprodukt(v);
            string query = "INSERT INTO VermAnlagen (VA_VPRef, VA_Anlageart,VA_Riester,VA_VWL,VA_Spardauer,VA_AktWert,VA_Zinssatz,VA_Zinsfest,VA_Nominal,VA_SparZiel,VA_SparWunsch, VA_BonusArt,VA_BonusArtEnde,VA_BonusHoehe,VA_BonusHoeheProz,VA_KostenKonto,VA_Verwendungszweck) VALUES(@VID, @Anlageart, @Riester, @VWL, @Spardauer, @AktWert, @Zinssatz, @Zinsfest, @Nominal, @SparZiel, @SparWunsch, @BonusArt, @BonusArtEnde, @BonusHoehe, @BonusHoeheProz, @Kostenkonto, @Verwendungszweck)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@Anlageart", v.Anlageart, "@Riester", v.Riester, "@VWL", v.VWL, "@Spardauer", v.Spardauer, "@AktWert", v.AktWert, "@Zinssatz", v.Zinssatz, "@Zinsfest", v.Zinsfest, "@Nominal", v.Nominal, "SparZiel", v.SparZiel, "@SparWunsch", v.SparWunsch, "@BonusArt", v.BonusArt, "@BonusArtEnde", v.BonusArtEnde, "@BonusHoehe", v.BonusHoehe, "@BonusHoeheProz", v.BonusHoeheProz, "@KostenKonto", v.KostenKonto, "@Verwendungszweck", v.Verwendungszweck);
            // As in CreateBET, the VersAnlagen row is inserted directly rather than built through
            // RebuildVersAnlagen.
            query = "INSERT INTO VersAnlagen (Vertraege, Fristigkeit) VALUES (@VID, @F)";
            Connection.ExecuteNonQueryEx(query, Transaction, "@VID", v.Id, "@F", v.Fristigkeit);
        }
    }
}
