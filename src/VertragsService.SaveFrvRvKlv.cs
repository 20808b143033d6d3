/*
 * Writes a contract's detail fields into its VersLV row, keyed by LV_PoliceRef, for three DTO
 * kinds: FRVDto, RVDto and KLVDto. Each Save method follows the same order. It validates the DTO
 * first, then sends one parameterized UPDATE through Connection.ExecuteNonQueryEx, then stores
 * dependent data. That data is risk data and BAV for FRV and RV, with fund extras for FRV only,
 * and an inline BAV upsert for KLV. All statements run on the DetailsCreator's shared Connection
 * and Transaction. GetDurchfuehrungswegValue turns the BAV enum into the text stored in the BAV
 * table.
 */
using BJ.DB;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Microsoft.Extensions.Logging;
using _Foerderungsarten = Alnolin.Agenta.Vertrag.FrvRvDto.Foerderungsarten;

namespace Alnolin.Agenta.DB;

    public partial class VertragsService : DataService<VertragsDto>, IVertragsService
    {
        private partial class DetailsCreator
        {
        #region Save Details

        /// <summary>
        /// Saves an FRVDto. Validation runs before any SQL is sent, and the VersLV update runs
        /// before the dependent saves. Unlike SaveRV, it also writes the Anlagekonzept, Rendite and
        /// Rentenbezugsmodell columns and the fund extras, but not LV_Ueberschuss or LV_Raucher.
        /// </summary>
        private void SaveFRV(FRVDto v)
        {
            // ValidateFrvRv is shared with SaveRV and is called before the statement is built, so
            // nothing has reached the database yet when it runs.
            ValidateFrvRv(v);
            // Only the listed columns are set, and any other VersLV column keeps its value. Some
            // parameter names differ from their columns: LV_BUZ_BF_Vers takes @BUZ_Risikozeit,
            // LV_BUZ_BF_Lst takes @BUZ_Leistungszeit and LV_BUZ_Risiko takes @BUZ_Risikozuschlag.
            // If no row has LV_PoliceRef equal to the Id, the UPDATE changes zero rows and inserts
            // nothing.
            string sql = "Update VersLV SET " +
                         "LV_BeguenstigtLeben=@BeguenstigtLeben," +
                         "LV_BeguenstigtTod=@BeguenstigtTod," +
                         "LV_VersPerson=@VP," +
                         "LV_Foerderungsart=@Foerderungsart," +
                         "LV_BeitragBis=@BeitragBis," +
                         "LV_RenteBegin=@RenteBegin," +
                         "LV_BeginnZahlung=@BeginnZahlung," +
                         "LV_Dynamik=@Dynamik," +
                         "LV_Anlagekonzept=@Anlagekonzept," +
                         "LV_Rendite=@Rendite," +
                         "LV_TodAnsparphase=@TodAnsparphase," +
                         "LV_TodRentenbezug=@TodRentenbezug," +
                         "LV_Rentengarantiezeit=@Rentengarantiezeit," +
                         "LV_Rentensteigerung=@Rentensteigerung," +
                         "LV_RentenDynamik=@RentenDynamik," +
                         "LV_Rentenbezugsmodell=@Rentenbezugsmodell," +
                         "LV_GarRente=@GarRente," +
                         "LV_VersSumme=@VersSumme," +
                         "LV_GesRente=@GesRente," +
                         "LV_AblaufLst=@AblaufLst," +
                         "LV_RueckKauf=@RueckKauf," +
                         "LV_RueckKaufDatum=@RueckKaufDatum," +
                         "LV_BUZ=@BUZ," +
                         "LV_Witwenrente=@Witwenrente," +
                         "LV_Verwendungszweck=@Verwendungszweck," +
                         "LV_BUZ_Berechnungsvorgabe=@BUZ_Berechnungsvorgabe, " +
                         "LV_BUZ_Ueberschuss=@BUZ_Ueberschuss, " +
                         "LV_BUZ_Rentensteigerung=@BUZ_Rentensteigerung, " +
                         "LV_BUZ_Beitragsanteil=@BUZ_Beitragsanteil, " +
                         "LV_BUZ_BF_Vers=@BUZ_Risikozeit, " +
                         "LV_BUZ_BF_Lst=@BUZ_Leistungszeit, " +
                         "LV_BUZ_Risiko=@BUZ_Risikozuschlag, " +
                         "LV_BUZ_Beruf=@BUZ_Beruf, " +
                         "LV_BUZ_Gruppe=@BUZ_Gruppe, " +
                         "LV_RiesterBerecht=@RiesterBerecht, " +
                         "LV_Beitragsbestimmung=@Beitragsbestimmung," +
                         "LV_BUZ_DynHV=@BUZ_DynHv, " +
                         "LV_BUZ_Rente=@BUZ_Rente " +
                         "WHERE LV_PoliceRef=@VID";

            // Values are passed as alternating name/value pairs in a different order from the SET
            // list, so each @name in the SQL needs a matching pair somewhere in this call. When
            // v.BUZ is null, every BUZ_ column is written as NULL, while LV_BUZ still takes the
            // separate BUZAktiv flag. RiesterBerecht and Beitragsbestimmung are stored only when
            // Foerderungsart is Riester. For example, a non-Riester contract whose Riester object
            // is filled stores NULL in both. A Riester contract with a null Riester object also
            // stores NULL in both.
            Connection.ExecuteNonQueryEx(sql, Transaction,
                                                        "@VID", v.Id,
                                                        "@BeguenstigtLeben", v.BeguenstigtLeben,
                                                        "@BeguenstigtTod", v.BeguenstigtTod,
                                                        "@VP", v.VP,
                                                        "@Rentensteigerung", v.Rentensteigerung,
                                                        "@BeitragBis", v.BeitragBis,
                                                        "@RenteBegin", v.RenteBegin,
                                                        "@BeginnZahlung", v.BeginnZahlung,
                                                        "@Dynamik", v.Dynamik,
                                                        "@Anlagekonzept", v.Anlagekonzept,
                                                        "@Rendite", v.Rendite,
                                                        "@TodAnsparphase", v.TodAnsparphase,
                                                        "@TodRentenbezug", v.TodRentenbezug,
                                                        "@Rentengarantiezeit", v.Rentengarantiezeit,
                                                        "@RentenDynamik", v.RentenDynamik,
                                                        "@Rentenbezugsmodell", v.Rentenbezugsmodell,
                                                        "@GarRente", v.GarRente,
                                                        "@VersSumme", v.VersSumme,
                                                        "@GesRente", v.GesRente,
                                                        "@AblaufLst", v.AblaufLst,
                                                        "@RueckKauf", v.RueckKauf,
                                                        "@RueckKaufDatum", v.RueckKaufDatum,
                                                        "@BUZ", v.BUZAktiv,
                                                        "@Witwenrente", v.Witwenrente,
                                                        "@Verwendungszweck", v.Verwendungszweck,
                                                        "@BUZ_Berechnungsvorgabe", v.BUZ?.Berechnungsvorgabe,
                                                        "@BUZ_Ueberschuss", v.BUZ?.Ueberschuss,
                                                        "@BUZ_Rentensteigerung", v.BUZ?.Rentensteigerung,
                                                        "@BUZ_Beitragsanteil", v.BUZ?.Beitragsanteil,
                                                        "@BUZ_Risikozeit", v.BUZ?.Risikozeit,
                                                        "@BUZ_Risikozuschlag", v.BUZ?.Risikozuschlag,
                                                        "@BUZ_Beruf", v.BUZ?.Beruf,
                                                        "@BUZ_Gruppe", v.BUZ?.Gruppe,
                                                        "@BUZ_Leistungszeit", v.BUZ?.Leistungszeit,
                                                        "@BUZ_DynHv", v.BUZ?.DynHv,
                                                        "@BUZ_Rente", v.BUZ?.Rente,
                                                        "@RiesterBerecht", v.Foerderungsart == _Foerderungsarten.Riester && v.Riester != null ? GetRiesterBerechtValue(v.Riester.Foerderungsberechtigt) : null,
                                                        "@Foerderungsart", GetFoerderungsartValue(v.Foerderungsart),
                                                        "@Beitragsbestimmung", v.Foerderungsart == _Foerderungsarten.Riester ? v.Riester?.Beitragsbestimmung : null);

            // Risk data is stored against the insured person and the policy, so VP is passed
            // along with it.
            SaveRisk(v.VPRisiken, v.VP, v.Id);
            // Free funds come first in the combined list, followed by Wertsicherungsfonds.
            // Enumerable.Concat throws on a null source, so both collections must be non-null
            // here.
            UpdateFLVZusaetze(Transaction, v.Id, v.FreieFonds.Concat(v.Wertsicherungsfonds).ToList());
            // Transaction is passed explicitly, so the BAV write joins the same transaction as the
            // VersLV update above.
            UpdateBAV(Transaction, v);
        }

        /// <summary>
        /// Saves an RVDto in the same order as SaveFRV. It omits Anlagekonzept, Rendite and
        /// Rentenbezugsmodell, adds LV_Ueberschuss and LV_Raucher, and has no fund-extras step.
        /// </summary>
        private void SaveRV(RVDto v)
        {
            // Uses the same validator as SaveFRV before any statement is built.
            ValidateFrvRv(v);
            // LV_Ueberschuss is filled from the DTO's Ueberschussverwendung. LV_Raucher is filled
            // from the risk data rather than from a field of the contract itself.
            string sql = "Update VersLV SET " +
                         "LV_BeguenstigtLeben=@BeguenstigtLeben," +
                         "LV_BeguenstigtTod=@BeguenstigtTod," +
                         "LV_VersPerson=@VP," +
                         "LV_Foerderungsart=@Foerderungsart," +
                         "LV_BeitragBis=@BeitragBis," +
                         "LV_RenteBegin=@RenteBegin," +
                         "LV_BeginnZahlung=@BeginnZahlung," +
                         "LV_Dynamik=@Dynamik," +
                         "LV_TodAnsparphase=@TodAnsparphase," +
                         "LV_TodRentenbezug=@TodRentenbezug," +
                         "LV_Rentengarantiezeit=@Rentengarantiezeit," +
                         "LV_Rentensteigerung=@Rentensteigerung," +
                         "LV_RentenDynamik=@RentenDynamik, " +
                         "LV_GarRente=@GarRente," +
                         "LV_VersSumme=@VersSumme," +
                         "LV_GesRente=@GesRente," +
                         "LV_AblaufLst=@AblaufLst," +
                         "LV_RueckKauf=@RueckKauf," +
                         "LV_RueckKaufDatum=@RueckKaufDatum," +
                         "LV_BUZ=@BUZ," +
                         "LV_Witwenrente=@Witwenrente," +
                         "LV_Verwendungszweck=@Verwendungszweck," +
                         "LV_BUZ_Berechnungsvorgabe=@BUZ_Berechnungsvorgabe, " +
                         "LV_BUZ_Ueberschuss=@BUZ_Ueberschuss, " +
                         "LV_BUZ_Rentensteigerung=@BUZ_Rentensteigerung, " +
                         "LV_BUZ_Beitragsanteil=@BUZ_Beitragsanteil, " +
                         "LV_BUZ_BF_Vers=@BUZ_Risikozeit, " +
                         "LV_BUZ_BF_Lst=@BUZ_Leistungszeit, " +
                         "LV_BUZ_Risiko=@BUZ_Risikozuschlag, " +
                         "LV_BUZ_Beruf=@BUZ_Beruf, " +
                         "LV_BUZ_Gruppe=@BUZ_Gruppe, " +
                         "LV_RiesterBerecht=@RiesterBerecht, " +
                         "LV_Beitragsbestimmung=@Beitragsbestimmung," +
                         "LV_BUZ_DynHV=@BUZ_DynHv, " +
                         "LV_BUZ_Rente=@BUZ_Rente," +
                         "LV_Ueberschuss=@Ueberschussverwendung, " +
                         "LV_Raucher=@Raucher " +
                         "WHERE LV_PoliceRef=@VID";

            // An empty Ueberschussverwendung is turned into null, so both "" and null end up as
            // NULL in LV_Ueberschuss. If VPRisiken is null, @Raucher becomes NULL, while SaveRisk
            // below still receives that null. The BUZ and Riester rules are the same as in
            // SaveFRV: a null BUZ nulls every BUZ_ column, and the Riester columns are set only
            // for the Riester Foerderungsart.
            Connection.ExecuteNonQueryEx(sql, Transaction,
                                                        "@VID", v.Id,
                                                        "@BeguenstigtLeben", v.BeguenstigtLeben,
                                                        "@BeguenstigtTod", v.BeguenstigtTod,
                                                        "@VP", v.VP,
                                                        "@Rentensteigerung", v.Rentensteigerung,
                                                        "@BeitragBis", v.BeitragBis,
                                                        "@RenteBegin", v.RenteBegin,
                                                        "@BeginnZahlung", v.BeginnZahlung,
                                                        "@Dynamik", v.Dynamik,
                                                        "@TodAnsparphase", v.TodAnsparphase,
                                                        "@TodRentenbezug", v.TodRentenbezug,
                                                        "@Rentengarantiezeit", v.Rentengarantiezeit,
                                                        "@RentenDynamik", v.RentenDynamik,
                                                        "@Ueberschussverwendung", string.IsNullOrEmpty(v.Ueberschussverwendung) ? null : v.Ueberschussverwendung,
                                                        "@GarRente", v.GarRente,
                                                        "@VersSumme", v.VersSumme,
                                                        "@GesRente", v.GesRente,
                                                        "@AblaufLst", v.AblaufLst,
                                                        "@RueckKauf", v.RueckKauf,
                                                        "@RueckKaufDatum", v.RueckKaufDatum,
                                                        "@BUZ", v.BUZAktiv,
                                                        "@Witwenrente", v.Witwenrente,
                                                        "@Verwendungszweck", v.Verwendungszweck,
                                                        "@BUZ_Berechnungsvorgabe", v.BUZ?.Berechnungsvorgabe,
                                                        "@BUZ_Ueberschuss", v.BUZ?.Ueberschuss,
                                                        "@BUZ_Rentensteigerung", v.BUZ?.Rentensteigerung,
                                                        "@BUZ_Beitragsanteil", v.BUZ?.Beitragsanteil,
                                                        "@BUZ_Risikozeit", v.BUZ?.Risikozeit,
                                                        "@BUZ_Risikozuschlag", v.BUZ?.Risikozuschlag,
                                                        "@BUZ_Beruf", v.BUZ?.Beruf,
                                                        "@BUZ_Gruppe", v.BUZ?.Gruppe,
                                                        "@BUZ_Leistungszeit", v.BUZ?.Leistungszeit,
                                                        "@BUZ_DynHv", v.BUZ?.DynHv,
                                                        "@BUZ_Rente", v.BUZ?.Rente,
                                                        "@RiesterBerecht", v.Foerderungsart == _Foerderungsarten.Riester && v.Riester != null ? GetRiesterBerechtValue(v.Riester.Foerderungsberechtigt) : null,
                                                        "@Foerderungsart", GetFoerderungsartValue(v.Foerderungsart),
                                                        "@Beitragsbestimmung", v.Foerderungsart == _Foerderungsarten.Riester ? v.Riester?.Beitragsbestimmung : null,
                                                        "@Raucher", v.VPRisiken?.Raucher);

            // Receives the same arguments as in SaveFRV and runs after the VersLV row has been
            // updated.
            SaveRisk(v.VPRisiken, v.VP, v.Id);
            // Writes BAV through the shared helper and transaction, exactly as SaveFRV does.
            UpdateBAV(Transaction, v);
        }

        /// <summary>
        /// Saves a KLVDto using its own validator and its own column set. Several columns differ
        /// from FRV/RV, such as LV_BUZ_Bfrei, LV_BUZ_Vers, LV_BUZ_Lst, LV_TFSumme, LV_UZV and the
        /// Riester phase columns. BAV is written here with an inline upsert instead of UpdateBAV,
        /// and no risk data is saved.
        /// </summary>
        private void SaveKLV(KLVDto v)
        {
            // ValidateKLV runs before any SQL, mirroring the FRV/RV save order.
            ValidateKLV(v);
            // LV_VersPerson is filled from VersPerson here, whereas FRV and RV use VP.
            // LV_RiesterAPhase and LV_RiesterBeginnZahlg are written only by this method.
            string sql = "Update VersLV SET " +
                         "LV_BeguenstigtLeben=@BeguenstigtLeben, LV_Ueberschuss=@LV_Ueberschuss," +
                         "LV_BeguenstigtTod=@BeguenstigtTod," +
                         "LV_VersPerson=@VersPerson," +
                         "LV_Foerderungsart=@Foerderungsart," +
                         "LV_BeitragBis=@BeitragBis," +
                         "LV_RenteBegin=@RenteBegin," +
                         "LV_BeginnZahlung=@BeginnZahlung," +
                         "LV_Dynamik=@Dynamik," +
                         "LV_VersSumme=@VersSumme," +
                         "LV_GesRente=@GesRente," +
                         "LV_AblaufLst=@AblaufLst," +
                         "LV_RueckKauf=@RueckKauf," +
                         "LV_RueckKaufDatum=@RueckKaufDatum," +
                         "LV_BUZ=@BUZ," +
                         "LV_BUZ_Rente=@BUZ_Rente," +
                         "LV_BUZ_Bfrei=@BUZ_Bfrei," +
                         "LV_BUZ_Risiko=@BUZ_Risiko," +
                         "LV_BUZ_Beitragsanteil=@BUZ_Beitragsanteil," +
                         "LV_BUZ_Vers=@BUZ_Vers," +
                         "LV_BUZ_Lst=@BUZ_Lst," +
                         "LV_Verwendungszweck=@Verwendungszweck," +
                         "LV_BruttoBeitrag=@BruttoBeitrag," +
                         "LV_TFSumme=@TFSumme," +
                         "LV_UZV_Summe=@UZVSumme," +
                         "LV_UZV=@UZV, " +
                         "LV_RiesterBerecht=@RiesterBerecht, " +
                         "LV_Beitragsbestimmung=@Beitragsbestimmung, " +
                         "LV_RiesterAPhase=@RiesterAPhase," +
                         "LV_RiesterBeginnZahlg=@RiesterBeginnZahlg " +
                         "WHERE LV_PoliceRef=@VID";

            // The expression v.BUZ ?? false ? x : null parses as (v.BUZ ?? false) ? x : null. For
            // example, BUZ null or false writes NULL to all six BUZ_ columns, while BUZ true
            // writes the DTO values. LV_BUZ itself receives v.BUZ unchanged, so a null flag stays
            // NULL. The Riester values are stored as they are, without GetRiesterBerechtValue and
            // whatever the Foerderungsart is. Only a null Riester object turns all four into NULL.
            Connection.ExecuteNonQueryEx(sql, Transaction,
                                 "@VID", v.Id,
                                 "@BeguenstigtLeben", v.BeguenstigtLeben,
                                 "@LV_Ueberschuss", v.Ueberschuss,
                                 "@BeguenstigtTod", v.BeguenstigtTod,
                                 "@VersPerson", v.VersPerson,
                                 "@Foerderungsart", GetFoerderungsartValue(v.Foerderungsart),
                                 "@BeitragBis", v.BeitragBis,
                                 "@RenteBegin", v.RenteBegin,
                                 "@BeginnZahlung", v.BeginnZahlung,
                                 "@Dynamik", v.Dynamik,
                                 "@VersSumme", v.VersSumme,
                                 "@GesRente", v.GesRente,
                                 "@AblaufLst", v.AblaufLst,
                                 "@RueckKauf", v.RueckKauf,
                                 "@RueckKaufDatum", v.RueckKaufDatum,
                                 "@Verwendungszweck", v.Verwendungszweck,
                                 "@BruttoBeitrag", v.BruttoBeitrag,
                                 "@TFSumme", v.TFSumme,
                                 "@UZVSumme", v.UZVSumme,
                                 "@UZV", v.UZV,
                                 "@BUZ", v.BUZ,
                                 "@BUZ_Rente", v.BUZ ?? false ? v.BUZ_Rente : null,
                                 "@BUZ_Bfrei", v.BUZ ?? false ? v.BUZ_Befreiung : null,
                                 "@BUZ_Risiko", v.BUZ ?? false ? v.BUZ_Risikozuschlag : null,
                                 "@BUZ_Beitragsanteil", v.BUZ ?? false ? v.BUZ_Beitragsanteil : null,
                                 "@BUZ_Vers", v.BUZ ?? false ? v.BUZ_Risikozeit : null,
                                 "@BUZ_Lst", v.BUZ ?? false ? v.BUZ_Leistungszeit : null,
                                 "@RiesterBerecht", v.Riester?.Foerderungsberechtigt,
                                 "@Beitragsbestimmung", v.Riester?.Beitragsbestimmung,
                                 "@RiesterAPhase", v.Riester?.Aufbauphase,
                                 "@RiesterBeginnZahlg", v.Riester?.BeginnZahlung);

            // A single T-SQL batch either updates the BAV row whose BAV_VPRef equals the policy Id
            // or inserts one, so at most this statement keeps one row per policy. BAV_LastUpdate
            // is set from the database server's clock through GETDATE(), not from the application.
            string sqlBav = "IF EXISTS (SELECT 1 FROM BAV WHERE BAV_VPRef=@VID) " +
                            "UPDATE BAV SET BAV_Durchfuehrungsweg=@BAV_Durchfuehrungsweg, BAV_Finanzierungdurch=@BAV_Finanzierungdurch, BAV_Hybridprodukt=@BAV_Hybridprodukt, BAV_Fondsname=@BAV_Fondsname, " +
                            "BAV_Anspruch_AR=@BAV_Anspruch_AR, BAV_Anspruch_HR=@BAV_Anspruch_HR, BAV_Anspruch_BU=@BAV_Anspruch_BU, BAV_Anspruch_Kapital=@BAV_Anspruch_Kapital, BAV_gespaltenesBezugsrecht=@BAV_gespaltenesBezugsrecht, BAV_LastUpdate=GETDATE() " +
                            "WHERE BAV_VPRef=@VID " +
                            "ELSE " +
                            "INSERT INTO BAV (BAV_VPRef, BAV_Durchfuehrungsweg, BAV_Finanzierungdurch, BAV_Hybridprodukt, BAV_Fondsname, BAV_Anspruch_AR, BAV_Anspruch_HR, BAV_Anspruch_BU, BAV_Anspruch_Kapital, BAV_gespaltenesBezugsrecht, BAV_LastUpdate) " +
                            "VALUES (@VID, @BAV_Durchfuehrungsweg, @BAV_Finanzierungdurch, @BAV_Hybridprodukt, @BAV_Fondsname, @BAV_Anspruch_AR, @BAV_Anspruch_HR, @BAV_Anspruch_BU, @BAV_Anspruch_Kapital, @BAV_gespaltenesBezugsrecht, GETDATE())";

            // The BAV statement is skipped when v.BAV is null, so an existing BAV row is then left
            // untouched and not deleted. Only Durchfuehrungsweg is converted to text, and the
            // other BAV fields are passed through unchanged.
            if (v.BAV != null)
                Connection.ExecuteNonQueryEx(sqlBav, Transaction,
                                                    "@VID", v.Id,
                                                    "@BAV_Durchfuehrungsweg", GetDurchfuehrungswegValue(v.BAV.Durchfuehrungsweg),
                                                    "@BAV_Finanzierungdurch", v.BAV.Finanzierungdurch,
                                                    "@BAV_Hybridprodukt", v.BAV.Hybridprodukt,
                                                    "@BAV_Fondsname", v.BAV.Fondsname,
                                                    "@BAV_Anspruch_AR", v.BAV.Anspruch_AR,
                                                    "@BAV_Anspruch_HR", v.BAV.Anspruch_HR,
                                                    "@BAV_Anspruch_BU", v.BAV.Anspruch_BU,
                                                    "@BAV_Anspruch_Kapital", v.BAV.Anspruch_Kapital,
                                                    "@BAV_gespaltenesBezugsrecht", v.BAV.GespaltenesBezugsrecht);
        }

        #endregion Save Details
        /// <summary>
        /// Maps a Durchfuehrungsweg to the text stored in BAV_Durchfuehrungsweg. For example,
        /// Direktversicherung40b becomes "Direktversicherung 40b" and Unterstuetzungskasse becomes
        /// "Unterstützungskasse". Six values are mapped.
        /// </summary>
        private static string? GetDurchfuehrungswegValue(KLVDto.FoerderungBAV.Durchfuehrungswege? x)
        {
            // A null input and any enum value not listed, such as an integer cast to the enum,
            // both fall to the discard arm and return null, so the column is written as NULL.
            return x switch
             {
                 KLVDto.FoerderungBAV.Durchfuehrungswege.Direktzusage => "Direktzusage",
                 KLVDto.FoerderungBAV.Durchfuehrungswege.Direktversicherung363 => "Direktversicherung 3.63",
                 KLVDto.FoerderungBAV.Durchfuehrungswege.Direktversicherung40b => "Direktversicherung 40b",
                 KLVDto.FoerderungBAV.Durchfuehrungswege.Unterstuetzungskasse => "Unterstützungskasse",
                 KLVDto.FoerderungBAV.Durchfuehrungswege.Pensionskasse363 => "Pensionskasse 3.63",
                 KLVDto.FoerderungBAV.Durchfuehrungswege.Pensionsfonds363 => "Pensionsfonds 3.63",
                _ => null
             };
        }

        }
    }
