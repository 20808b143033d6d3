/*
 * Validates and writes the type-specific detail data of a contract record. Each contract type has
 * a Save method that updates one row of its own table (VersLV for the life-like types, VersUV,
 * VersIPR, VersKFZ, VersGKV, VersKV), selected by the policy reference v.Id. Where a Save method
 * has a validator, it runs first and throws ValidationException with a field key and a German
 * message, so a rejected record reaches none of that method's writes. The life-like validators
 * share helpers such as ValidateLVGrunddaten and ValidateBruttobeitrag, so changing one of them
 * changes the rules for several contract types at once. Every statement goes through
 * this.Connection with this.Transaction; the life-like saves also pass person risks to SaveRisk,
 * and SaveGFV hands its positions to UpdateFLVZusaetze in the same transaction.
 */
namespace Alnolin.Agenta.DB {
    using System;
    using BJ.DB;
    using Alnolin.Agenta.Vertrag;

    /// <summary>
    /// Service für Vertragsdatensätze.
    /// </summary>
    public partial class VertragsService {
        private partial class DetailsCreator {
            #region Load and Save

            /// <summary>
            /// Saves an RLV record in three steps: validation, then risk data for the insured
            /// person and for the optional second (connected-life) person, then one UPDATE of the
            /// VersLV row whose LV_PoliceRef equals v.Id.
            /// </summary>
            private void SaveRLV(RLVDto v) {
                // Runs before any write, so a ValidationException leaves both SaveRisk calls and
                // the UPDATE unexecuted.
                ValidateRLV(v);
                // Runs before the UPDATE, which later reads VerbundeneLeben?.VPRisiken?.Id for the
                // LV_Risiken column.
                SaveRisk(v.VPRisiken, v.VP, v.Id);
                // With no VerbundeneLeben, both the risks and the person arrive here as null
                // through the ?. chain; the third argument is 0 rather than v.Id, as in SaveSG.
                SaveRisk(v.VerbundeneLeben?.VPRisiken, v.VerbundeneLeben?.VP, 0);

                #region LV-ähnliche Daten

                // Column and parameter names do not always match: LV_BUZ_Vers takes
                // @BUZ_Risikozeit, LV_BUZ_Lst takes @BUZ_Leistungszeit and LV_Risiken takes
                // @VP2Risiken. Every @name here needs a matching name/value pair in the call
                // below.
                var sql1 = "Update VersLV SET "
                        + "LV_VersSumme=@VersSumme,"
                        + "LV_BruttoBeitrag=@BruttoBeitrag,"
                        + "LV_RLV_AnzahlKinder=@AnzahlKinder,"
                        + "LV_Ueberschuss=@Ueberschuss,"
                        + "LV_TFVerlauf=@TFVerlauf,"
                        + "LV_RentenDynamik=@RentenDynamik,"
                        + "LV_GarRente=@GarRente,"
                        + "LV_BeguenstigtLeben=@BeguenstigtLeben,"
                        + "LV_BeguenstigtTod=@BeguenstigtTod,"
                        + "LV_VersPerson=@VP,"
                        + "LV_Foerderungsart=@Foerderungsart,"
                        + "LV_BeitragBis=@BeitragBis,"
                        + "LV_RenteBegin=@RenteBegin,"
                        + "LV_BeginnZahlung=@BeginnZahlung,"
                        + "LV_Dynamik=@Dynamik,"
                        + "LV_Rendite=@Rendite,"
                        + "LV_GesRente=@GesRente,"
                        + "LV_AblaufLst=@AblaufLst,"
                        + "LV_RueckKauf=@RueckKauf,"
                        + "LV_RueckKaufDatum=@RueckKaufDatum,"
                        + "LV_BUZ=@BUZ,"
                        + "LV_Verwendungszweck=@Verwendungszweck,"

                        + "LV_TFSumme=@TFSumme,"
                        + "LV_FondsTyp=@FondsTyp,"
                        + "LV_FondsName=@FondsName,"

                        + "LV_BUZ_Berechnungsvorgabe=@BUZ_Berechnungsvorgabe, "
                        + "LV_BUZ_Ueberschuss=@BUZ_Ueberschuss,"
                        + "LV_BUZ_Rentensteigerung=@BUZ_Rentensteigerung, "
                        + "LV_BUZ_Beitragsanteil=@BUZ_Beitragsanteil, "
                        + "LV_BUZ_Vers=@BUZ_Risikozeit, "
                        + "LV_BUZ_Lst=@BUZ_Leistungszeit, "
                        + "LV_BUZ_Risiko=@BUZ_Risikozuschlag, "
                        + "LV_BUZ_Beruf=@BUZ_Beruf, "
                        + "LV_BUZ_Gruppe=@BUZ_Gruppe, "

                        + "LV_VerbLeben=@VerbLeben,"
                        + "LV_Person2=@VN2, "
                        + "LV_VersPerson2=@VP2, "
                        + "LV_BeguenstigtTod2=@BeguenstigtTod2, "
                        + "LV_Risiken=@VP2Risiken,"
                        + "LV_VerssummeDD=@VerssummeDD,"
                        + "LV_BUZ_DynHV=@BUZ_DynHv, "
                        + "LV_BUZ_Rente=@BUZ_Rente "

                        + "WHERE LV_PoliceRef=@VID";

                // The arguments after the transaction are alternating name/value pairs, so their
                // order need not follow the SET list, but no pair may lose its partner. The BUZ
                // object is stored as a flag plus columns: with v.BUZ null, @BUZ is false and each
                // @BUZ_* value is null through ?. ; VerbundeneLeben is handled the same way via
                // @VerbLeben. A null RentenDynamik is written as 0 here, whereas SaveSG passes it
                // through unchanged.
                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@Ueberschuss", v.Ueberschuss,
                    "@TFVerlauf", v.TFVerlauf,
                    "@RentenDynamik", v.RentenDynamik ?? 0,
                    "@VersSumme", v.VersSumme,
                    "@BruttoBeitrag", v.BruttoBeitrag,
                    "@GarRente", v.GarRente,
                    "@AnzahlKinder", v.AnzahlKinder,
                    "@BeguenstigtLeben", v.BeguenstigtLeben,
                    "@BeguenstigtTod", v.BeguenstigtTod,
                    "@VP", v.VP,
                    "@Foerderungsart", v.Foerderungsart,
                    "@BeitragBis", v.BeitragBis,
                    "@RenteBegin", v.RenteBegin,
                    "@BeginnZahlung", v.BeginnZahlung,
                    "@Dynamik", v.Dynamik,
                    "@Rendite", v.Rendite,
                    "@GesRente", v.GesRente,
                    "@AblaufLst", v.AblaufLst,
                    "@RueckKauf", v.RueckKauf,
                    "@RueckKaufDatum", v.RueckKaufDatum,
                    "@BUZ", v.BUZ != null,
                    "@Verwendungszweck", v.Verwendungszweck,

                    "@TFSumme", v.TFSumme,
                    "@FondsTyp", v.FondsTyp,
                    "@FondsName", v.FondsName,

                    "@BUZ_Berechnungsvorgabe", (int?)v.BUZ?.Berechnungsvorgabe,
                    "@BUZ_Ueberschuss", v.BUZ?.Ueberschuss,
                    "@BUZ_Rentensteigerung", v.BUZ?.Rentensteigerung,
                    "@BUZ_Beitragsanteil", v.BUZ?.Beitragsanteil,
                    "@BUZ_Risikozeit", v.BUZ?.Risikozeit,
                    "@BUZ_Leistungszeit", v.BUZ?.Leistungszeit,
                    "@BUZ_Risikozuschlag", v.BUZ?.Risikozuschlag,
                    "@BUZ_Beruf", v.BUZ?.Beruf,
                    "@BUZ_DynHv", v.BUZ?.DynHv,
                    "@BUZ_Rente", v.BUZ?.Rente,
                    "@BUZ_Gruppe", v.BUZ?.Gruppe,
                    "@VerbLeben", v.VerbundeneLeben != null,
                    "@VN2", v.VerbundeneLeben?.VN,
                    "@VP2", v.VerbundeneLeben?.VP,
                    "@BeguenstigtTod2", v.VerbundeneLeben?.BeguenstigtTod,
                    "@VP2Risiken", v.VerbundeneLeben?.VPRisiken?.Id,
                    "@VerssummeDD", v.VerssummeDD
                );

                #endregion LV-ähnliche Daten
            }

            /// <summary>
            /// Saves an EUV record into the same VersLV table, using a smaller column set and field
            /// names of its own (Versperson, BUZLst, BUZRente and so on).
            /// </summary>
            private void SaveEUV(EUVDto v) {
                ValidateBeitragsdynamik(v.Dynamik);
                // BUZLst is passed as the optional leistungBis, so here the "Leistung bis" date
                // check applies to that value.
                ValidateLVGrunddaten(v.BruttoBeitrag, v.BeitragBis, v.Ueberschuss, v.BUZLst);

                // Only these twelve columns are set; the other VersLV columns of the row keep
                // their values.
                var sql1 = "Update VersLV SET "
                        + "LV_Versperson=@Versperson,"
                        + "LV_BeitragBis=@BeitragBis,"
                        + "LV_Dynamik=@Dynamik,"
                        + "LV_BruttoBeitrag=@BruttoBeitrag,"
                        + "LV_Ueberschuss=@Ueberschuss,"
                        + "LV_Tarifart=@Tarifart,"
                        + "LV_BUZ_Lst=@BUZLst,"
                        + "LV_BUZ_Rente=@BUZRente,"
                        + "LV_BUZ_Risiko=@BUZRisiko,"
                        + "LV_BUZ_Gruppe=@BUZGruppe,"
                        + "LV_BUZ_Beruf=@BUZBeruf,"
                        + "LV_Rentensteigerung=@Rentensteigerung "
                        + "WHERE LV_PoliceRef=@VID";

                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@Versperson", v.Versperson,
                    "@BeitragBis", v.BeitragBis,
                    "@Dynamik", v.Dynamik,
                    "@BruttoBeitrag", v.BruttoBeitrag,
                    "@Ueberschuss", v.Ueberschuss,
                    "@Tarifart", v.Tarifart,
                    "@BUZLst", v.BUZLst,
                    "@BUZRente", v.BUZRente,
                    "@BUZRisiko", v.BUZRisiko,
                    "@BUZGruppe", v.BUZGruppe,
                    "@BUZBeruf", v.BUZBeruf,
                    "@Rentensteigerung", v.Rentensteigerung
                );

                // Unlike the other save methods, risks are saved here after the update.
                SaveRisk(v.VPRisiken, v.Versperson, v.Id);
            }

            /// <summary>
            /// Accepts null and any value with at most three decimal places. decimal.Round to 3
            /// places leaves 12.345 unchanged, while 12.3456 rounds to 12.346, which differs from
            /// the input and throws.
            /// </summary>
            private static void ValidateBruttobeitrag(decimal? beitrag) {
                if (beitrag != null && decimal.Round(beitrag.Value, 3) != beitrag.Value) {
                    throw new ValidationException("Bruttobeitrag", "Bruttobeitrag darf höchstens drei Nachkommastellen enthalten.");
                }
            }

            /// <summary>
            /// Shared base check for EUV, KLV and RLV: premium precision, the "Beitrag bis" date,
            /// an optional "Leistung bis" date (null when the caller omits it) and a 30-character
            /// limit on the surplus text. The checks run in this order and the first failure
            /// throws.
            /// </summary>
            private static void ValidateLVGrunddaten(decimal? brutto, DateTime? beitragBis, string ueberschuss, DateTime? leistungBis = null) {
                ValidateBruttobeitrag(brutto);
                ValidateVertragsdatum(beitragBis, "Beitrag bis");
                ValidateVertragsdatum(leistungBis, "Leistung bis");
                ValidateTextLength(ueberschuss, 30, "Überschuss");
            }

            private static void ValidateKLV(KLVDto v) {
                ValidateBeitragsdynamik(v.Dynamik);

                // Rejects a record whose insured person is also the death-benefit beneficiary.
                // With VersPerson null the comparison is skipped, so a missing person never
                // triggers this error.
                if (v.VersPerson is not null
                        && v.VersPerson == v.BeguenstigtTod
                ) {
                    throw new ValidationException("BeguenstigtTod",
                        "Die versicherte Person darf nicht im Todesfall berechtigt sein.");
                }

                ValidateZweiNachkommastellen(v.BeginnZahlung, "Beginnzahlung");
                // Each of the four BAV pledges is checked on its own; with BAV null all four calls
                // receive null.
                ValidateBavZusage(v.BAV?.Anspruch_AR, "Zusage Altersrente");
                ValidateBavZusage(v.BAV?.Anspruch_HR, "Zusage Witwenrente");
                ValidateBavZusage(v.BAV?.Anspruch_BU, "Zusage BU-Rente");
                ValidateBavZusage(v.BAV?.Anspruch_Kapital, "Zusage Kapitalabfindung");
                // No leistungBis is passed here, so that parameter of ValidateLVGrunddaten is
                // null.
                ValidateLVGrunddaten(v.BruttoBeitrag, v.BeitragBis, v.Ueberschuss);
                ValidateVertragsdatum(v.RenteBegin, "Rente ab");
                ValidateVertragsdatum(v.RueckKaufDatum, "Wertungsdatum");
                // The BU dates and amount are checked only when BUZ equals true; otherwise they
                // are skipped. ValidateRLV instead always makes these calls, passing values
                // through BUZ?.
                if (v.BUZ == true) {
                    ValidateVertragsdatum(v.BUZ_Risikozeit, "Risiko bis");
                    ValidateVertragsdatum(v.BUZ_Leistungszeit, "Leistung bis");
                    ValidateCentbetrag(v.BUZ_Beitragsanteil, "BU-Beitragsanteil");
                }
            }

            /// <summary>
            /// Applies the same beneficiary rule as ValidateKLV to the VP field of an RLV record,
            /// followed by the shared life checks and the date and amount checks of the optional
            /// BUZ block.
            /// </summary>
            private static void ValidateRLV(RLVDto v) {
                ValidateBeitragsdynamik(v.Dynamik);

                if (v.VP is not null
                        && v.VP == v.BeguenstigtTod
                ) {
                    throw new ValidationException("BeguenstigtTod",
                        "Die versicherte Person darf nicht im Todesfall berechtigt sein.");
                }

                ValidateLVGrunddaten(v.BruttoBeitrag, v.BeitragBis, v.Ueberschuss);
                ValidateVertragsdatum(v.RenteBegin, "Rente ab");
                ValidateVertragsdatum(v.RueckKaufDatum, "Wertungsdatum");
                // With BUZ null, these three calls still run and receive null values.
                ValidateVertragsdatum(v.BUZ?.Risikozeit, "Risiko bis");
                ValidateVertragsdatum(v.BUZ?.Leistungszeit, "Leistung bis");
                ValidateCentbetrag(v.BUZ?.Beitragsanteil, "BU-Beitragsanteil");
            }

            /// <summary>
            /// Validates a GFV record before SaveGFV writes it; the checks run in order and the
            /// first failure throws.
            /// </summary>
            private static void ValidateGFV(GFVDto v) {
                ValidateBeitragsdynamik(v.Dynamik);

                // Risikozuschlag must be null or a whole number in the 16-bit signed range. A null
                // value matches neither relational pattern and skips the Truncate test. 40000
                // fails the range check, and 12.5 truncates to 12, which differs from 12.5 and
                // throws.
                if (v.Risikozuschlag is < short.MinValue or > short.MaxValue
                        || v.Risikozuschlag != null && decimal.Truncate(v.Risikozuschlag.Value) != v.Risikozuschlag.Value
                ) {
                    throw new ValidationException("Risikozuschlag",
                        "Risikozuschlag muss eine ganze Zahl zwischen -32768 und 32767 sein.");
                }

                ValidateBruttobeitrag(v.BruttoBeitrag);

                // A null Rendite passes because the lifted comparison yields false. 1000 throws,
                // while 999.99 passes on to the following checks.
                if (v.Rendite > 999.99m) {
                    throw new ValidationException("Rendite", "Rendite darf höchstens 999,99 Prozent betragen.");
                }

                ValidateZweiNachkommastellen(v.Rendite, "Rendite");
                ValidateZweiNachkommastellen(v.Investmentguthaben, "Guthaben");
                ValidateVertragsdatum(v.BeitragBis, "Beitrag bis");
                ValidateVertragsdatum(v.LeistungBis, "Leistung bis");
                ValidateVertragsdatum(v.InvestmentguthabenVom, "Guthaben vom");
                ValidateTextLength(v.Ueberschussverwendung, 30, "Überschuss");
                ValidateTextLength(v.FondsTyp, 30, "Fondsart");
            }

            /// <summary>
            /// Validates, updates the VersLV row, then saves the insured person's risks and finally
            /// the additional positions, all with this.Transaction.
            /// </summary>
            private void SaveGFV(GFVDto v) {
                ValidateGFV(v);
                // Several GFV fields reuse columns that other types fill under other names:
                // LeistungBis goes to LV_BUZ_Lst, Risikozuschlag to LV_BUZ_Risiko, Risikogruppe to
                // LV_BUZ_Gruppe and Ueberschussverwendung to LV_Ueberschuss.
                var sql1 = "Update VersLV SET "
                        + "LV_Versperson=@Versperson,"
                        + "LV_BeitragBis=@BeitragBis,"
                        + "LV_Dynamik=@Dynamik,"
                        + "LV_BruttoBeitrag=@BruttoBeitrag,"
                        + "LV_Ueberschuss=@Ueberschuss,"
                        + "LV_BUZ_Lst=@LeistungBis,"
                        + "LV_BUZ_Rente=@Rente,"
                        + "LV_BUZ_Risiko=@Risikozuschlag,"
                        + "LV_BUZ_Gruppe=@Risikogruppe,"
                        + "LV_BUZ_Beruf=@Beruf,"
                        + "LV_Rentensteigerung=@Rentensteigerung, "
                        + "LV_Rendite=@Rendite, "
                        + "LV_FondsTyp=@FondsTyp,"
                        + "LV_Investmentguthaben=@Investmentguthaben,"
                        + "LV_InvestmentguthabenVom=@InvestmentguthabenVom,"
                        + "LV_Anlagekonzept=@Anlagekonzept "
                        + "WHERE LV_PoliceRef=@VID";

                // VP is written to LV_Versperson through the parameter @Versperson.
                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@Versperson", v.VP,
                    "@BeitragBis", v.BeitragBis,
                    "@Dynamik", v.Dynamik,
                    "@BruttoBeitrag", v.BruttoBeitrag,
                    "@Ueberschuss", v.Ueberschussverwendung,
                    "@LeistungBis", v.LeistungBis,
                    "@Rente", v.Rente,
                    "@Risikozuschlag", v.Risikozuschlag,
                    "@Risikogruppe", v.Risikogruppe,
                    "@Beruf", v.Beruf,
                    "@Rentensteigerung", v.Rentensteigerung,
                    "@Rendite", v.Rendite,
                    "@FondsTyp", v.FondsTyp,
                    "@Investmentguthaben", v.Investmentguthaben,
                    "@InvestmentguthabenVom", v.InvestmentguthabenVom,
                    "@Anlagekonzept", v.Anlagekonzept
                );

                // Here the risks follow the UPDATE, as in SaveEUV; SaveRLV and SaveSG save them
                // before it.
                SaveRisk(v.VPRisiken, v.VP, v.Id);
                // Runs last and receives the transaction as an explicit argument.
                UpdateFLVZusaetze(this.Transaction, v.Id, v.Positionen);
            }

            /// <summary>
            /// Checks an SG record: dynamics, premium precision, the "Beitrag bis" date, the
            /// optional BUZ block (null values when BUZ is null), and 30-character limits on the
            /// course and surplus texts.
            /// </summary>
            private static void ValidateSG(SGDto v) {
                ValidateBeitragsdynamik(v.Dynamik);
                ValidateBruttobeitrag(v.BruttoBeitrag);
                ValidateVertragsdatum(v.BeitragBis, "Beitrag bis");
                ValidateVertragsdatum(v.BUZ?.Risikozeit, "Risiko bis");
                ValidateVertragsdatum(v.BUZ?.Leistungszeit, "Leistung bis");
                ValidateCentbetrag(v.BUZ?.Beitragsanteil, "BU-Beitragsanteil");
                ValidateTextLength(v.TFVerlauf, 30, "Verlauf");
                ValidateTextLength(v.Ueberschuss, 30, "Überschuss");
            }

            /// <summary>
            /// Follows the same order as SaveRLV: validation, risk data for VP1 and the optional
            /// connected-life person, then one UPDATE of the VersLV row.
            /// </summary>
            private void SaveSG(SGDto v) {
                ValidateSG(v);

                // VP1 and VP1Risiken fill the role that VP and VPRisiken have in the other life
                // types.
                SaveRisk(v.VP1Risiken, v.VP1, v.Id);
                SaveRisk(v.VerbundeneLeben?.VPRisiken, v.VerbundeneLeben?.VP, 0);

                #region LV-ähnliche Daten

                // LV_Ueberschuss goes through NULLIF, so an empty surplus text is stored as NULL
                // rather than as empty text; SaveRLV writes the same column without this.
                var sql1 = "Update VersLV SET "
                        + "LV_BeguenstigtLeben=@BeguenstigtLeben, "
                        + "LV_VersPerson=@Versperson, "
                        + "LV_BeguenstigtTod=@BeguenstigtTod, "
                        + "LV_BeitragBis=@BeitragBis, "
                        + "LV_Dynamik=@Dynamik, "
                        + "LV_GarRente=@GarRente, "
                        + "LV_TFVerlauf=@TFVerlauf, "
                        + "LV_RLV_AnzahlKinder=@AnzahlKinder, "
                        + "LV_VerbLeben=@VerbLeben, "
                        + "LV_RentenDynamik=@RentenDynamik, "
                        + "LV_VersSumme=@VersSumme, "
                        + "LV_BruttoBeitrag=@BruttoBeitrag, "
                        + "LV_BUZ=@BUZ,"
                        + "LV_Ueberschuss=NULLIF(@Ueberschuss,''),"
                        + "LV_UZV=@UZV, "
                        + "LV_Person2=@VN2, "
                        + "LV_VersPerson2=@VP2, "
                        + "LV_BeguenstigtTod2=@BeguenstigtTod2, "
                        + "LV_Risiken=@VP2Risiken, "
                        + "LV_UZV_Summe=@UZV_Summe, "

                        + "LV_BUZ_Berechnungsvorgabe=@BUZ_Berechnungsvorgabe, "
                        + "LV_BUZ_Ueberschuss=@BUZ_Ueberschuss, "
                        + "LV_BUZ_Rentensteigerung=@BUZ_Rentensteigerung, "
                        + "LV_BUZ_Beitragsanteil=@BUZ_Beitragsanteil, "
                        + "LV_BUZ_Vers=@BUZ_Risikozeit, "
                        + "LV_BUZ_Lst=@BUZ_Leistungszeit, "
                        + "LV_BUZ_Risiko=@BUZ_Risikozuschlag, "
                        + "LV_BUZ_Beruf=@BUZ_Beruf, "
                        + "LV_BUZ_Gruppe=@BUZ_Gruppe,"
                        + "LV_BUZ_DynHV=@BUZ_DynHv, "
                        + "LV_BUZ_Rente=@BUZ_Rente "
                        + "WHERE LV_PoliceRef=@VID";

                // As in SaveRLV, @BUZ and @VerbLeben are flags derived from whether the nested
                // objects exist, and every value read through ?. becomes null when its object is
                // missing.
                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@BeguenstigtLeben", v.BeguenstigtLeben,
                    "@Versperson", v.VP1,
                    "@BeguenstigtTod", v.BeguenstigtTod,
                    "@BeitragBis", v.BeitragBis,
                    "@Dynamik", v.Dynamik,
                    "@GarRente", v.GarRente,
                    "@TFVerlauf", v.TFVerlauf,
                    "@AnzahlKinder", v.AnzahlKinder,
                    "@VerbLeben", v.VerbundeneLeben != null,
                    "@RentenDynamik", v.RentenDynamik,
                    "@VersSumme", v.VersSumme,
                    "@BruttoBeitrag", v.BruttoBeitrag,
                    "@BUZ", v.BUZ != null,
                    "@Ueberschuss", v.Ueberschuss,
                    "@UZV", v.UZV,
                    "@VN2", v.VerbundeneLeben?.VN,
                    "@VP2", v.VerbundeneLeben?.VP,
                    "@BeguenstigtTod2", v.VerbundeneLeben?.BeguenstigtTod,
                    "@VP2Risiken", v.VerbundeneLeben?.VPRisiken?.Id,
                    "@UZV_Summe", v.UZV_Summe,
                    "@BUZ_Berechnungsvorgabe", v.BUZ?.Berechnungsvorgabe,
                    "@BUZ_DynHv", v.BUZ?.DynHv,
                    "@BUZ_Rente", v.BUZ?.Rente,
                    "@BUZ_Ueberschuss", v.BUZ?.Ueberschuss,
                    "@BUZ_Rentensteigerung", v.BUZ?.Rentensteigerung,
                    "@BUZ_Beitragsanteil", v.BUZ?.Beitragsanteil,
                    "@BUZ_Risikozeit", v.BUZ?.Risikozeit,
                    "@BUZ_Risikozuschlag", v.BUZ?.Risikozuschlag,
                    "@BUZ_Beruf", v.BUZ?.Beruf,
                    "@BUZ_Gruppe", v.BUZ?.Gruppe,
                    "@BUZ_Leistungszeit", v.BUZ?.Leistungszeit
                );

                #endregion LV-ähnliche Daten
            }

            /// <summary>
            /// Writes a UR record's values into its VersUV row in one UPDATE, without a validation
            /// step before it.
            /// </summary>
            private void SaveUR(URDto v) {
                // VersUV uses UV_-prefixed columns and its own key column UV_PoliceRef; VP goes
                // into UV_VersPersonId.
                var sql1 = "Update VersUV SET "
                        + "UV_BeguenstigtID=@BeguenstigtID,"
                        + "UV_VersPersonId=@VersPerson,"
                        + "UV_Progression=@Progression,"
                        + "UV_Dynamik=@Dynamik,"
                        + "UV_KTG_Karenz=@KTGKarenz,"
                        + "UV_KosmOp=@KosmOp,"
                        + "UV_Bergung=@Bergung,"
                        + "UV_KHTG=@KHTG,"
                        + "UV_Genesung=@Genesung,"
                        + "UV_BasisInv=@BasisInv,"
                        + "UV_Todesfall=@Todesfall,"
                        + "UV_KTG=@KTG,"
                        + "UV_Uebergang=@Uebergang,"
                        + "UV_SofortLst=@SofortLst,"
                        + "UV_Kur=@Kur,"
                        + "UV_Rente=@Rente,"
                        + "UV_Gefahrengruppe=@Gefahrengruppe,"
                        + "UV_VorvertragGekuendigtDurch=@VorvertragGekuendigtDurch "
                        + "WHERE UV_PoliceRef=@VID";

                // Each name string is followed by its value; @VersPerson carries v.VP.
                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@BeguenstigtID", v.BeguenstigtID,
                    "@VersPerson", v.VP,
                    "@Progression", v.Progression,
                    "@Dynamik", v.Dynamik,
                    "@KTGKarenz", v.KTGKarenz,
                    "@KosmOp", v.KosmOp,
                    "@Bergung", v.Bergung,
                    "@KHTG", v.KHTG,
                    "@Genesung", v.Genesung,
                    "@BasisInv", v.BasisInv,
                    "@Todesfall", v.Todesfall,
                    "@KTG", v.KTG,
                    "@Uebergang", v.Uebergang,
                    "@SofortLst", v.SofortLst,
                    "@Kur", v.Kur,
                    "@Rente", v.Rente,
                    "@Gefahrengruppe", v.Gefahrengruppe,
                    "@VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch
                );
            }

            #endregion Load and Save

            #region Save IPR

            /// <summary>
            /// Checks an IPR record as an else-if chain, so only the first failing rule is
            /// reported. For example, GarRente 0 with Todesfallleistung -1 yields the
            /// Todesfallleistung error, and the flags are examined only after both amounts pass.
            /// </summary>
            private static void ValidateIPR(IPRDto v) {
                // Zero is allowed, and null is rejected explicitly because a null amount would not
                // satisfy the < 0 test on its own.
                if (v.GarRente is null || v.GarRente < 0) {
                    throw new ValidationException("GarRente", "Bitte eine monatliche Rente ab 0 Euro eingeben.");
                } else if (v.Todesfallleistung is null || v.Todesfallleistung < 0) {
                    throw new ValidationException("Todesfallleistung", "Bitte eine Todesfallleistung ab 0 Euro eingeben.");
                } else if (v.Beitragsschutz is not (0 or 1)
                        || v.BeitragsbefreiungAb is not (0 or 1)
                        || v.Sofortleistung is not (0 or 1)
                ) {
                    // The pattern "is not (0 or 1)" also matches null, so each of the three flags
                    // must be present and exactly 0 or 1. A 2 or a missing value raises this
                    // single combined error.
                    throw new ValidationException("Vertragsmerkmale", "Bitte die IPR-Vertragsmerkmale mit Ja oder Nein angeben.");
                }
            }

            /// <summary>
            /// Validates, then updates the VersIPR row whose IPR_PoliceRef equals v.Id.
            /// </summary>
            private void SaveIPR(IPRDto v) {
                ValidateIPR(v);

                var sql1 = "UPDATE VersIPR SET "
                        + "IPR_Person=@Person,"
                        + "IPR_GarRente=@GarRente,"
                        + "IPR_Beitragsschutz=@Beitragsschutz,"
                        + "IPR_Todesfallleistung=@Todesfallleistung,"
                        + "IPR_BeitragsbefreiungAb=@BeitragsbefreiungAb,"
                        + "IPR_Sofortleistung=@Sofortleistung "
                        + "WHERE IPR_PoliceRef=@VID";

                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@Person", v.Person,
                    "@GarRente", v.GarRente,
                    "@Beitragsschutz", v.Beitragsschutz,
                    "@Todesfallleistung", v.Todesfallleistung,
                    "@BeitragsbefreiungAb", v.BeitragsbefreiungAb,
                    "@Sofortleistung", v.Sofortleistung
                );
            }

            #endregion Save IPR

            #region Save MO

            /// <summary>
            /// Validates a MO record field by field; the first failure throws.
            /// </summary>
            private static void ValidateMO(MODto v) {
                // SFSondereinstufung has to be set explicitly; null is the only value rejected
                // here.
                if (v.SFSondereinstufung is null) {
                    throw new ValidationException("SFSondereinstufung",
                        "Bitte die Sondereinstufung mit Ja oder Nein angeben.");
                }

                // Each text field has its own length limit, from 80 characters for Typ down to 10
                // for Kennzeichenart, HSN, TSN, HPSF and KaskoSF.
                ValidateTextLength(v.Typ, 80, "Typ");
                ValidateTextLength(v.Kennz, 12, "Kennz");
                ValidateTextLength(v.Kennzeichenart, 10, "Kennzeichenart");
                ValidateTextLength(v.Fahrzeugidentnummer, 30, "Fahrzeugidentnummer");
                ValidateTextLength(v.HSN, 10, "HSN");
                ValidateTextLength(v.TSN, 10, "TSN");
                ValidateTextLength(v.HPDeckung, 50, "HPDeckung");
                ValidateTextLength(v.Kaskoart, 20, "Kaskoart");
                ValidateTextLength(v.HPSF, 10, "HPSF");
                ValidateTextLength(v.KaskoSF, 10, "KaskoSF");

                // Negative Selbstbeteiligung amounts are rejected before the cent checks. A null
                // TKSB or VKSB compares false with 0 and passes.
                if (v.TKSB < 0 || v.VKSB < 0) {
                    throw new ValidationException("Selbstbeteiligung", "Die Selbstbeteiligung darf nicht negativ sein.");
                }

                ValidateCentbetrag(v.TKSB, "Teilkasko Selbstbeteiligung");
                ValidateCentbetrag(v.VKSB, "Vollkasko Selbstbeteiligung");
            }

            /// <summary>
            /// Validates, then writes the record to the VersKFZ row whose KFZ_PoliceRef equals
            /// v.Id.
            /// </summary>
            private void SaveMO(MODto v) {
                ValidateMO(v);

                var sql1 = "Update VersKFZ SET "
                        + "KFZ_HP_Deckung=@HPDeckung,"
                        + "KFZ_Kaskoart=@Kaskoart,"
                        + "KFZ_TK_SB=@TKSB,"
                        + "KFZ_SF_Sondereinstufung=@SFSondereinstufung,"
                        + "KFZ_HP_SF=@HPSF,"
                        + "KFZ_KASKO_SF=@KaskoSF,"
                        + "KFZ_VK_SB=@VKSB,"
                        + "KFZ_Typ=@Typ,"
                        + "KFZ_Fahrzeugidentnummer=@Fahrzeugidentnummer,"
                        + "KFZ_HSN=@HSN,"
                        + "KFZ_Kennzeichenart=@Kennzeichenart,"
                        + "KFZ_TSN=@TSN,"
                        + "KFZ_Kennz=@Kennz "
                        + "WHERE KFZ_PoliceRef=@VID";

                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@HPDeckung", v.HPDeckung,
                    "@Kaskoart", v.Kaskoart,
                    "@TKSB", v.TKSB,
                    "@SFSondereinstufung", v.SFSondereinstufung,
                    "@HPSF", v.HPSF,
                    "@KaskoSF", v.KaskoSF,
                    "@VKSB", v.VKSB,
                    "@Typ", v.Typ,
                    "@Fahrzeugidentnummer", v.Fahrzeugidentnummer,
                    "@HSN", v.HSN,
                    "@Kennzeichenart", v.Kennzeichenart,
                    "@TSN", v.TSN,
                    "@Kennz", v.Kennz
                );
            }

            #endregion Save MO

            #region Save GKV

            /// <summary>
            /// Writes a GKV record into VersGKV in one UPDATE. The row is found by GV_KV_PoliceRef,
            /// and the person column is named Person, without the table prefix.
            /// </summary>
            private void SaveGKV(GKVDto v) {
                var sql1 = "Update VersGKV SET "
                        + "Person=@Person,"
                        + "GV_KV_Fam=@Fam,"
                        + "GV_KV_Btr=@KVBtr,"
                        + "GV_PV_Btr=@PVBtr,"
                        + "GV_PV_BtrAn=@BtrAn,"
                        + "GV_KV_Wahltarif=@Wahltarif,"
                        + "GV_KV_LFZ=@LFZ,"
                        + "GV_PV_Satz=@PVSatz "
                        + "WHERE GV_KV_PoliceRef=@VID";

                // Parameter names are shortened forms of the DTO fields; for example, @Fam carries
                // Familienversichert and @BtrAn carries BeitragAN into GV_PV_BtrAn.
                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@Person", v.VPID,
                    "@Fam", v.Familienversichert,
                    "@KVBtr", v.KVBeitrag,
                    "@PVSatz", v.PVSatz,
                    "@PVBtr", v.PVBeitrag,
                    "@BtrAn", v.BeitragAN,
                    "@Wahltarif", v.Wahltarif,
                    "@LFZ", v.LFZ
                );
            }

            #endregion Save GKV

            #region Save KVV

            /// <summary>
            /// SaveKVV, SaveKVZ and SaveKVB issue the same statement against VersKV, setting only
            /// KV_VerspersonID from VPID for the row whose KV_PoliceRef equals v.Id. They differ
            /// only in the parameter name and the DTO type.
            /// </summary>
            private void SaveKVV(KVVDto v) {
                var sql1 = "Update VersKV SET "
                        + "KV_VerspersonID=@KVVerspersonID "
                        + "WHERE KV_PoliceRef=@VID";

                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@KVVerspersonID", v.VPID
                );
            }

            #endregion Save KVV

            #region Save KVZ

            private void SaveKVZ(KVZDto v) {
                var sql1 = "Update VersKV SET "
                        + "KV_VerspersonID=@Versperson "
                        + "WHERE KV_PoliceRef=@VID";

                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@Versperson", v.VPID
                );
            }

            #endregion Save KVZ

            #region Save KVB

            /// <summary>
            /// Identical to SaveKVZ apart from the DTO type.
            /// </summary>
            private void SaveKVB(KVBDto v) {
                var sql1 = "Update VersKV SET "
                        + "KV_VerspersonID=@Versperson "
                        + "WHERE KV_PoliceRef=@VID";

                this.Connection.ExecuteNonQueryEx(sql1, this.Transaction,
                    "@VID", v.Id,
                    "@Versperson", v.VPID
                );
            }

            #endregion Save KVB
        }
    }
}
