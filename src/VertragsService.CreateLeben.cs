/*
 * Writes the product-specific detail rows for a newly created insurance contract. Each Create
 * method takes one contract DTO and writes a row keyed by the contract id, v.Id, into VersLV,
 * VersUV or VersIPR. Every method except CreateUR validates the DTO first. Some methods then write
 * more data: person risk records through SaveRisk, BAV rows, or FLV positions. All statements go
 * through the shared Connection with the shared Transaction, so the detail rows, risk records and
 * follow-up tables for one contract all belong to the same transaction as the caller's other
 * writes.
 */
using BJ.DB;
using Alnolin.Agenta.Vertrag;

namespace Alnolin.Agenta.DB
{
    public partial class VertragsService : DataService<VertragsDto>, IVertragsService
    {
        private partial class DetailsCreator
        {
            private void CreateRV(RVDto v)
            {
                // Validation runs before any statement is issued for this contract.
                ValidateFrvRv(v);

                string sql = @"INSERT INTO VersLV (LV_BeguenstigtLeben,LV_BeguenstigtTod,LV_VersPerson,LV_Foerderungsart,LV_BeitragBis,LV_RenteBegin,LV_BeginnZahlung,LV_Dynamik,LV_TodAnsparphase,LV_TodRentenbezug,LV_Rentengarantiezeit,LV_Rentensteigerung,LV_RentenDynamik, LV_GarRente,LV_VersSumme,LV_GesRente,LV_AblaufLst,LV_RueckKauf,LV_RueckKaufDatum,LV_BUZ,LV_Witwenrente,LV_Verwendungszweck,LV_BUZ_Berechnungsvorgabe, LV_BUZ_Ueberschuss, LV_BUZ_Rentensteigerung, LV_BUZ_Beitragsanteil, LV_BUZ_BF_Vers, LV_BUZ_BF_Lst, LV_BUZ_Risiko, LV_BUZ_Beruf, LV_BUZ_Gruppe, LV_RiesterBerecht, LV_Beitragsbestimmung,LV_BUZ_DynHV, LV_BUZ_Rente,LV_Ueberschuss,LV_Raucher, LV_PoliceRef) VALUES (@LV_BeguenstigtLeben, @LV_BeguenstigtTod, @LV_VersPerson, @LV_Foerderungsart, @LV_BeitragBis, @LV_RenteBegin, @LV_BeginnZahlung, @LV_Dynamik, @LV_TodAnsparphase, @LV_TodRentenbezug, @LV_Rentengarantiezeit, @LV_Rentensteigerung, @LV_RentenDynamik, @LV_GarRente, @LV_VersSumme, @LV_GesRente, @LV_AblaufLst, @LV_RueckKauf, @LV_RueckKaufDatum, @LV_BUZ, @LV_Witwenrente, @LV_Verwendungszweck, @LV_BUZ_Berechnungsvorgabe, @LV_BUZ_Ueberschuss, @LV_BUZ_Rentensteigerung, @LV_BUZ_Beitragsanteil, @LV_BUZ_BF_Vers, @LV_BUZ_BF_Lst, @LV_BUZ_Risiko, @LV_BUZ_Beruf, @LV_BUZ_Gruppe, @LV_RiesterBerecht, @LV_Beitragsbestimmung, @LV_BUZ_DynHV, @LV_BUZ_Rente, @LV_Ueberschuss,@LV_Raucher, @VID)";

                // Parameters go in as name/value pairs and are tied to placeholders by name, which
                // is why their order differs from the column list. An empty Ueberschussverwendung
                // is stored as NULL rather than an empty string, so "" becomes NULL. When v.BUZ is
                // null, every LV_BUZ_* detail column gets null, while LV_BUZ itself comes from
                // v.BUZAktiv. The Riester-only columns are filled only when Foerderungsart is
                // Riester. For any other Foerderungsart both are null. For Riester with a null
                // v.Riester, both are still null.
                Connection.ExecuteNonQueryEx(sql, Transaction,
                    "@VID", v.Id,
                    "@LV_BeguenstigtLeben", v.BeguenstigtLeben,
                    "@LV_BeguenstigtTod", v.BeguenstigtTod,
                    "@LV_VersPerson", v.VP,
                    "@LV_Rentensteigerung", v.Rentensteigerung,
                    "@LV_BeitragBis", v.BeitragBis,
                    "@LV_RenteBegin", v.RenteBegin,
                    "@LV_BeginnZahlung", v.BeginnZahlung,
                    "@LV_Dynamik", v.Dynamik,
                    "@LV_TodAnsparphase", v.TodAnsparphase,
                    "@LV_TodRentenbezug", v.TodRentenbezug,
                    "@LV_Rentengarantiezeit", v.Rentengarantiezeit,
                    "@LV_RentenDynamik", v.RentenDynamik,
                    "@LV_Ueberschuss", string.IsNullOrEmpty(v.Ueberschussverwendung) ? null : v.Ueberschussverwendung,
                    "@LV_GarRente", v.GarRente,
                    "@LV_VersSumme", v.VersSumme,
                    "@LV_GesRente", v.GesRente,
                    "@LV_AblaufLst", v.AblaufLst,
                    "@LV_RueckKauf", v.RueckKauf,
                    "@LV_RueckKaufDatum", v.RueckKaufDatum,
                    "@LV_BUZ", v.BUZAktiv,
                    "@LV_Witwenrente", v.Witwenrente,
                    "@LV_Verwendungszweck", v.Verwendungszweck,
                    "@LV_BUZ_Berechnungsvorgabe", v.BUZ?.Berechnungsvorgabe,
                    "@LV_BUZ_Ueberschuss", v.BUZ?.Ueberschuss,
                    "@LV_BUZ_Rentensteigerung", v.BUZ?.Rentensteigerung,
                    "@LV_BUZ_Beitragsanteil", v.BUZ?.Beitragsanteil,
                    "@LV_BUZ_BF_Vers", v.BUZ?.Risikozeit,
                    "@LV_BUZ_Risiko", v.BUZ?.Risikozuschlag,
                    "@LV_BUZ_Beruf", v.BUZ?.Beruf,
                    "@LV_BUZ_Gruppe", v.BUZ?.Gruppe,
                    "@LV_BUZ_BF_Lst", v.BUZ?.Leistungszeit,
                    "@LV_BUZ_DynHv", v.BUZ?.DynHv,
                    "@LV_BUZ_Rente", v.BUZ?.Rente,
                    "@LV_RiesterBerecht", v.Foerderungsart == FrvRvDto.Foerderungsarten.Riester && v.Riester != null ? GetRiesterBerechtValue(v.Riester.Foerderungsberechtigt) : null,
                    "@LV_Foerderungsart", GetFoerderungsartValue(v.Foerderungsart),
                    "@LV_Beitragsbestimmung", v.Foerderungsart == FrvRvDto.Foerderungsarten.Riester ? v.Riester?.Beitragsbestimmung : null,
                    "@LV_Raucher", v.VPRisiken?.Raucher);

                // The smoker flag goes into VersLV as LV_Raucher, and the full risk details go
                // through SaveRisk with the policy id.
                SaveRisk(v.VPRisiken, v.VP, v.Id);

                // Runs last and receives the same Transaction, so the BAV data is committed or
                // rolled back together with the VersLV row.
                UpdateBAV(Transaction, v);
            }

            /// <summary>
            /// Validates the DTO and writes the base record through InsertKlvRecord. The local Bav
            /// function then upserts the occupational-pension data, keyed by the contract id.
            /// </summary>
            private void CreateKLV(KLVDto v)
            {
                // Writes nothing when b.BAV is null. It is called with v itself, so v.Id, used for
                // BAV_VPRef, and b refer to the same contract.
                void Bav(KLVDto b)
                {
                    // The IF EXISTS / UPDATE / ELSE INSERT batch keeps one BAV row per BAV_VPRef.
                    // A second call for the same contract overwrites that row instead of adding a
                    // duplicate. BAV_LastUpdate is set by GETDATE() in both branches.
                    var sql = @"
          IF EXISTS (SELECT 1 FROM BAV WHERE BAV_VPRef=@BAV_VPRef)
            UPDATE BAV SET BAV_Durchfuehrungsweg=@BAV_Durchfuehrungsweg, BAV_Finanzierungdurch=@BAV_Finanzierungdurch,
              BAV_Hybridprodukt=@BAV_Hybridprodukt, BAV_Fondsname=@BAV_Fondsname, BAV_Anspruch_AR=@BAV_Anspruch_AR,
              BAV_Anspruch_HR=@BAV_Anspruch_HR, BAV_Anspruch_BU=@BAV_Anspruch_BU, BAV_Anspruch_Kapital=@BAV_Anspruch_Kapital,
              BAV_gespaltenesBezugsrecht=@BAV_gespaltenesBezugsrecht, BAV_LastUpdate=GETDATE() WHERE BAV_VPRef=@BAV_VPRef
          ELSE
            INSERT INTO BAV (
              BAV_VPRef, BAV_Durchfuehrungsweg, BAV_Finanzierungdurch,
              BAV_Hybridprodukt, BAV_Fondsname, BAV_Anspruch_AR, BAV_Anspruch_HR,
              BAV_Anspruch_BU, BAV_Anspruch_Kapital, BAV_gespaltenesBezugsrecht, BAV_LastUpdate)
            VALUES (
              @BAV_VPRef, @BAV_Durchfuehrungsweg, @BAV_Finanzierungdurch,
              @BAV_Hybridprodukt, @BAV_Fondsname, @BAV_Anspruch_AR, @BAV_Anspruch_HR,
              @BAV_Anspruch_BU, @BAV_Anspruch_Kapital, @BAV_gespaltenesBezugsrecht, GETDATE())";
                    if (b.BAV != null)
                    {
                        // Durchfuehrungsweg is converted by GetDurchfuehrungswegValue before it is
                        // stored, while the other BAV fields are passed as they are.
                        Connection.ExecuteNonQueryEx(sql, Transaction,
                            "@BAV_VPRef", v.Id,
                            "@BAV_Durchfuehrungsweg", GetDurchfuehrungswegValue(b.BAV.Durchfuehrungsweg),
                            "@BAV_Finanzierungdurch", b.BAV.Finanzierungdurch,
                            "@BAV_Hybridprodukt", b.BAV.Hybridprodukt,
                            "@BAV_Fondsname", b.BAV.Fondsname,
                            "@BAV_Anspruch_AR", b.BAV.Anspruch_AR,
                            "@BAV_Anspruch_HR", b.BAV.Anspruch_HR,
                            "@BAV_Anspruch_BU", b.BAV.Anspruch_BU,
                            "@BAV_Anspruch_Kapital", b.BAV.Anspruch_Kapital,
                            "@BAV_gespaltenesBezugsrecht", b.BAV.GespaltenesBezugsrecht);
                    }
                }
                ValidateKLV(v);

                // The base record is written before the BAV data, in the same transaction.
                InsertKlvRecord(v);
                Bav(v);
            }

            /// <summary>
            /// Saves risk data first, then inserts the VersLV row. The insert reads
            /// v.VerbundeneLeben?.VPRisiken?.Id into LV_Risiken, so the second person's risk object
            /// is saved before its id is used.
            /// </summary>
            private void CreateRLV(RLVDto v)
            {
                ValidateRLV(v);

                // The main insured person's risks are saved with the policy id.
                SaveRisk(v.VPRisiken, v.VP, v.Id);
                // The second person's risks use the call without a policy id. When there is no
                // connected life, both arguments are null.
                SaveRisk(v.VerbundeneLeben?.VPRisiken, v.VerbundeneLeben?.VP);

                // Several placeholders are named differently from their columns. LV_BUZ_Vers takes
                // @BUZ_Risikozeit, LV_BUZ_Lst takes @BUZ_Lst, LV_Risiken takes @VP2Risiken,
                // LV_Person2 takes @VN2 and LV_VersPerson2 takes @VP2. The pairing follows
                // position in the VALUES list, not the names.
                string sql = @"INSERT INTO VersLV (
            LV_VersSumme, LV_BruttoBeitrag, LV_RLV_AnzahlKinder, LV_Ueberschuss, LV_TFVerlauf, LV_RentenDynamik, LV_GarRente,
            LV_BeguenstigtLeben, LV_BeguenstigtTod, LV_VersPerson, LV_Foerderungsart, LV_BeitragBis,
            LV_RenteBegin, LV_BeginnZahlung, LV_Dynamik, LV_Rendite, LV_GesRente, LV_AblaufLst,
            LV_RueckKauf, LV_RueckKaufDatum, LV_BUZ, LV_Verwendungszweck, LV_TFSumme, LV_FondsTyp,
            LV_FondsName, LV_BUZ_Berechnungsvorgabe, LV_BUZ_Ueberschuss, LV_BUZ_Rentensteigerung,
            LV_BUZ_Beitragsanteil, LV_BUZ_Vers, LV_BUZ_Lst, LV_BUZ_Risiko, LV_BUZ_Beruf, LV_BUZ_Gruppe,
            LV_Risiken, LV_VerbLeben, LV_Person2, LV_VersPerson2, LV_BeguenstigtTod2, LV_VerssummeDD,
            LV_BUZ_DynHV, LV_BUZ_Rente, LV_PoliceRef)
        VALUES (
            @VersSumme, @BruttoBeitrag, @AnzahlKinder, @Ueberschuss, @TFVerlauf, @RentenDynamik, @GarRente,
            @BeguenstigtLeben, @BeguenstigtTod, @VersPerson, @Foerderungsart, @BeitragBis,
            @RenteBegin, @BeginnZahlung, @Dynamik, @Rendite, @GesRente, @AblaufLst,
            @RueckKauf, @RueckKaufDatum, @BUZ, @Verwendungszweck, @TFSumme, @FondsTyp,
            @FondsName, @BUZ_Berechnungsvorgabe, @BUZ_Ueberschuss, @BUZ_Rentensteigerung,
            @BUZ_Beitragsanteil, @BUZ_Risikozeit, @BUZ_Lst, @BUZ_Risiko, @BUZ_Beruf, @BUZ_Gruppe,
            @VP2Risiken, @VerbLeben, @VN2, @VP2, @BeguenstigtTod2, @VerssummeDD,
            @BUZ_DynHV, @BUZ_Rente, @VID)";

                // Here a null RentenDynamik is stored as 0, so null becomes 0. LV_BUZ is true
                // exactly when a BUZ object is present, and LV_VerbLeben is true exactly when
                // VerbundeneLeben is present. Berechnungsvorgabe is cast to int? so that it is
                // passed as a number, and it stays null without a BUZ. Foerderungsart is passed
                // directly, without the GetFoerderungsartValue mapping that CreateRV uses.
                Connection.ExecuteNonQueryEx(sql, Transaction,
                    "@VID", v.Id,
                    "@VersSumme", v.VersSumme,
                    "@BruttoBeitrag", v.BruttoBeitrag,
                    "@Ueberschuss", v.Ueberschuss,
                    "@TFVerlauf", v.TFVerlauf,
                    "@RentenDynamik", v.RentenDynamik ?? 0,
                    "@GarRente", v.GarRente,
                    "@AnzahlKinder", v.AnzahlKinder,
                    "@BeguenstigtLeben", v.BeguenstigtLeben,
                    "@BeguenstigtTod", v.BeguenstigtTod,
                    "@VersPerson", v.VP,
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
                    "@BUZ_Lst", v.BUZ?.Leistungszeit,
                    "@BUZ_Risiko", v.BUZ?.Risikozuschlag,
                    "@BUZ_Beruf", v.BUZ?.Beruf,
                    "@BUZ_Gruppe", v.BUZ?.Gruppe,
                    "@VerbLeben", v.VerbundeneLeben != null,
                    "@VP2Risiken", v.VerbundeneLeben?.VPRisiken?.Id,
                    "@VN2", v.VerbundeneLeben?.VN,
                    "@VP2", v.VerbundeneLeben?.VP,
                    "@BeguenstigtTod2", v.VerbundeneLeben?.BeguenstigtTod,
                    "@VerssummeDD", v.VerssummeDD,
                    "@BUZ_DynHV", v.BUZ?.DynHv,
                    "@BUZ_Rente", v.BUZ?.Rente);
            }

            /// <summary>
            /// Validates the contribution dynamics and the basic life-insurance figures separately
            /// instead of through one DTO validator. It then inserts a VersLV row that carries the
            /// BUZ values as flat fields of the DTO, and saves the insured person's risks.
            /// </summary>
            private void CreateEUV(EUVDto v)
            {
                ValidateBeitragsdynamik(v.Dynamik);
                ValidateLVGrunddaten(v.BruttoBeitrag, v.BeitragBis, v.Ueberschuss, v.BUZLst);
                // Assigns a new empty risk object only when none was supplied. This changes the
                // caller's DTO and ensures the later SaveRisk call receives a non-null object.
                v.VPRisiken ??= new();

                string sql = @"INSERT INTO VersLV (LV_Versperson,LV_BeitragBis,LV_Dynamik,LV_BruttoBeitrag,LV_Ueberschuss,LV_Tarifart,LV_BUZ_Lst,LV_BUZ_Rente,LV_BUZ_Risiko,LV_BUZ_Gruppe,LV_BUZ_Beruf,LV_Rentensteigerung, LV_PoliceRef)VALUES (@LV_Versperson, @LV_BeitragBis, @LV_Dynamik, @LV_BruttoBeitrag, @LV_Ueberschuss, @LV_Tarifart, @LV_BUZ_Lst, @LV_BUZ_Rente, @LV_BUZ_Risiko, @LV_BUZ_Gruppe, @LV_BUZ_Beruf, @LV_Rentensteigerung, @VID)";

                // Unlike the other LV inserts, this one fills LV_Tarifart. The BUZ columns come
                // from flat DTO properties such as BUZLst and BUZRente, which is why there is no
                // null-conditional access here.
                Connection.ExecuteNonQueryEx(sql, Transaction,
                    "@VID", v.Id,
                    "@LV_Versperson", v.Versperson,
                    "@LV_BeitragBis", v.BeitragBis,
                    "@LV_Dynamik", v.Dynamik,
                    "@LV_BruttoBeitrag", v.BruttoBeitrag,
                    "@LV_Ueberschuss", v.Ueberschuss,
                    "@LV_Tarifart", v.Tarifart,
                    "@LV_BUZ_Lst", v.BUZLst,
                    "@LV_BUZ_Rente", v.BUZRente,
                    "@LV_BUZ_Risiko", v.BUZRisiko,
                    "@LV_BUZ_Gruppe", v.BUZGruppe,
                    "@LV_BUZ_Beruf", v.BUZBeruf,
                    "@LV_Rentensteigerung", v.Rentensteigerung);

                SaveRisk(v.VPRisiken, v.Versperson, v.Id);
            }

            /// <summary>
            /// Validates the DTO and defaults its risk object. It then inserts the VersLV row with
            /// the fund fields, saves the insured person's risks and stores the position list
            /// through UpdateFLVZusaetze, all in that order and in one transaction.
            /// </summary>
            private void CreateGFV(GFVDto v)
            {
                ValidateGFV(v);
                v.VPRisiken ??= new();

                string sql = @"INSERT INTO VersLV (LV_Versperson,LV_BeitragBis,LV_Dynamik,LV_BruttoBeitrag,LV_Ueberschuss,LV_BUZ_Lst,LV_BUZ_Rente,LV_BUZ_Risiko,LV_BUZ_Gruppe,LV_BUZ_Beruf,LV_Rentensteigerung,LV_Rendite, LV_FondsTyp, LV_Investmentguthaben, LV_InvestmentguthabenVom,LV_Anlagekonzept, LV_PoliceRef)VALUES (@LV_Versperson, @LV_BeitragBis, @LV_Dynamik, @LV_BruttoBeitrag, @LV_Ueberschuss, @LV_BUZ_Lst, @LV_BUZ_Rente, @LV_BUZ_Risiko, @LV_BUZ_Gruppe, @LV_BUZ_Beruf, @LV_Rentensteigerung, @LV_Rendite, @LV_FondsTyp, @LV_Investmentguthaben, @LV_InvestmentguthabenVom, @LV_Anlagekonzept, @VID)";

                // This DTO's own properties are mapped onto the shared BUZ columns. LeistungBis
                // goes to LV_BUZ_Lst, Rente to LV_BUZ_Rente, Risikozuschlag to LV_BUZ_Risiko,
                // Risikogruppe to LV_BUZ_Gruppe and Beruf to LV_BUZ_Beruf. Ueberschussverwendung
                // lands in LV_Ueberschuss.
                Connection.ExecuteNonQueryEx(sql, Transaction,
                    "@VID", v.Id,
                    "@LV_Versperson", v.VP,
                    "@LV_BeitragBis", v.BeitragBis,
                    "@LV_Dynamik", v.Dynamik,
                    "@LV_BruttoBeitrag", v.BruttoBeitrag,
                    "@LV_Ueberschuss", v.Ueberschussverwendung,
                    "@LV_BUZ_Lst", v.LeistungBis,
                    "@LV_BUZ_Rente", v.Rente,
                    "@LV_BUZ_Risiko", v.Risikozuschlag,
                    "@LV_BUZ_Gruppe", v.Risikogruppe,
                    "@LV_BUZ_Beruf", v.Beruf,
                    "@LV_Rentensteigerung", v.Rentensteigerung,
                    "@LV_Rendite", v.Rendite,
                    "@LV_FondsTyp", v.FondsTyp,
                    "@LV_Investmentguthaben", v.Investmentguthaben,
                    "@LV_InvestmentguthabenVom", v.InvestmentguthabenVom,
                    "@LV_Anlagekonzept", v.Anlagekonzept);

                SaveRisk(v.VPRisiken, v.VP, v.Id);

                // The positions are written after the VersLV row, keyed by the same contract id.
                UpdateFLVZusaetze(Transaction, v.Id, v.Positionen);
            }

            private void CreateSG(SGDto v)
            {
                ValidateSG(v);
                v.VP1Risiken ??= new();

                SaveRisk(v.VP1Risiken, v.VP1, v.Id);
                SaveRisk(v.VerbundeneLeben?.VPRisiken, v.VerbundeneLeben?.VP);

                // NULLIF(@LV_Ueberschuss,'') turns an empty string into NULL inside SQL. An input
                // of "" stores NULL, while any non-empty value is stored unchanged.
                string sql = @"INSERT INTO VersLV (LV_BeguenstigtLeben, LV_BeguenstigtTod, LV_BeguenstigtTod2, LV_BeitragBis, LV_BruttoBeitrag, LV_BUZ, LV_BUZ_Beitragsanteil, LV_BUZ_Berechnungsvorgabe, LV_BUZ_Beruf, LV_BUZ_Vers, LV_BUZ_DynHV, LV_BUZ_Gruppe, LV_BUZ_Lst, LV_BUZ_Rente, LV_BUZ_Rentensteigerung, LV_BUZ_Risiko, LV_BUZ_Ueberschuss, LV_Dynamik, LV_GarRente, LV_Person2, LV_PoliceRef, LV_RLV_AnzahlKinder, LV_RentenDynamik, LV_Risiken, LV_TFVerlauf, LV_Ueberschuss, LV_UZV, LV_UZV_Summe, LV_VerbLeben, LV_VersPerson, LV_VersPerson2, LV_VersSumme)VALUES (@LV_BeguenstigtLeben, @LV_BeguenstigtTod, @LV_BeguenstigtTod2, @LV_BeitragBis, @LV_BruttoBeitrag, @LV_BUZ, @LV_BUZ_Beitragsanteil, @LV_BUZ_Berechnungsvorgabe, @LV_BUZ_Beruf, @LV_BUZ_Vers, @LV_BUZ_DynHV, @LV_BUZ_Gruppe, @LV_BUZ_Lst, @LV_BUZ_Rente, @LV_BUZ_Rentensteigerung, @LV_BUZ_Risiko, @LV_BUZ_Ueberschuss, @LV_Dynamik, @LV_GarRente, @LV_Person2, @LV_PoliceRef, @LV_RLV_AnzahlKinder, @LV_RentenDynamik, @LV_Risiken, @LV_TFVerlauf, NULLIF(@LV_Ueberschuss,''), @LV_UZV, @LV_UZV_Summe, @LV_VerbLeben, @LV_VersPerson, @LV_VersPerson2, @LV_VersSumme)";

                // LV_Risiken takes the second person's risk id, LV_Person2 takes that person's VN
                // and LV_VersPerson2 takes that person's VP. All three are null without a
                // connected life, and LV_VerbLeben is then false.
                Connection.ExecuteNonQueryEx(sql, Transaction,
                    "@LV_BeguenstigtLeben", v.BeguenstigtLeben,
                    "@LV_PoliceRef", v.Id,
                    "@LV_BeguenstigtTod", v.BeguenstigtTod,
                    "@LV_BeguenstigtTod2", v.VerbundeneLeben?.BeguenstigtTod,
                    "@LV_BeitragBis", v.BeitragBis,
                    "@LV_BruttoBeitrag", v.BruttoBeitrag,
                    "@LV_BUZ", v.BUZ != null,
                    "@LV_BUZ_Beitragsanteil", v.BUZ?.Beitragsanteil,
                    "@LV_BUZ_Berechnungsvorgabe", v.BUZ?.Berechnungsvorgabe,
                    "@LV_BUZ_Beruf", v.BUZ?.Beruf,
                    "@LV_BUZ_Vers", v.BUZ?.Risikozeit,
                    "@LV_BUZ_DynHv", v.BUZ?.DynHv,
                    "@LV_BUZ_Gruppe", v.BUZ?.Gruppe,
                    "@LV_BUZ_Lst", v.BUZ?.Leistungszeit,
                    "@LV_BUZ_Rente", v.BUZ?.Rente,
                    "@LV_BUZ_Rentensteigerung", v.BUZ?.Rentensteigerung,
                    "@LV_BUZ_Risiko", v.BUZ?.Risikozuschlag,
                    "@LV_BUZ_Ueberschuss", v.BUZ?.Ueberschuss,
                    "@LV_Dynamik", v.Dynamik,
                    "@LV_GarRente", v.GarRente,
                    "@LV_Person2", v.VerbundeneLeben?.VN,
                    "@LV_RentenDynamik", v.RentenDynamik,
                    "@LV_Risiken", v.VerbundeneLeben?.VPRisiken?.Id,
                    "@LV_RLV_AnzahlKinder", v.AnzahlKinder,
                    "@LV_TFVerlauf", v.TFVerlauf,
                    "@LV_Ueberschuss", v.Ueberschuss,
                    "@LV_UZV", v.UZV,
                    "@LV_UZV_Summe", v.UZV_Summe,
                    "@LV_VersPerson2", v.VerbundeneLeben?.VP,
                    "@LV_Versperson", v.VP1,
                    "@LV_VersSumme", v.VersSumme,
                    "@LV_VerbLeben", v.VerbundeneLeben != null
                );
            }

            /// <summary>
            /// Inserts one VersUV row for an accident contract, with UV_PoliceRef taken from v.Id.
            /// No validation call comes before the insert.
            /// </summary>
            private void CreateUR(URDto v)
            {
                string sql = @"INSERT INTO VersUV (UV_BasisInv, UV_BeguenstigtID, UV_Bergung, UV_Dynamik, UV_Gefahrengruppe, UV_Genesung, UV_KHTG, UV_KosmOp, UV_KTG, UV_KTG_Karenz, UV_Kur, UV_PoliceRef, UV_Progression, UV_Rente, UV_SofortLst, UV_Todesfall, UV_Uebergang, UV_VersPersonID, UV_VorvertragGekuendigtDurch)VALUES (@UV_BasisInv, @UV_BeguenstigtID, @UV_Bergung, @UV_Dynamik, @UV_Gefahrengruppe, @UV_Genesung, @UV_KHTG, @UV_KosmOp, @UV_KTG, @UV_KTG_Karenz, @UV_Kur, @UV_PoliceRef, @UV_Progression, @UV_Rente, @UV_SofortLst, @UV_Todesfall, @UV_Uebergang, @UV_VersPersonID, @UV_VorvertragGekuendigtDurch)";

                Connection.ExecuteNonQueryEx(sql, Transaction,
                    "@VID", v.Id,
                    "@UV_BeguenstigtID", v.BeguenstigtID,
                    "@UV_VersPersonID", v.VP,
                    "@UV_Progression", v.Progression,
                    "@UV_Dynamik", v.Dynamik,
                    "@UV_KTG_Karenz", v.KTGKarenz,
                    "@UV_KosmOp", v.KosmOp,
                    "@UV_Bergung", v.Bergung,
                    "@UV_KHTG", v.KHTG,
                    "@UV_Genesung", v.Genesung,
                    "@UV_BasisInv", v.BasisInv,
                    "@UV_Todesfall", v.Todesfall,
                    "@UV_KTG", v.KTG,
                    "@UV_Uebergang", v.Uebergang,
                    "@UV_SofortLst", v.SofortLst,
                    "@UV_Kur", v.Kur,
                    "@UV_Rente", v.Rente,
                    "@UV_Gefahrengruppe", v.Gefahrengruppe,
                    "@UV_VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch,
                    "@UV_PoliceRef", v.Id);
            }

            /// <summary>
            /// Validates the DTO and inserts one VersIPR row linked through IPR_PoliceRef to the
            /// contract id. No risk data or follow-up tables are written here.
            /// </summary>
            private void CreateIPR(IPRDto v)
            {
                ValidateIPR(v);

                string sql = @"INSERT INTO VersIPR (IPR_PoliceRef,IPR_Person,IPR_GarRente,IPR_Beitragsschutz,IPR_Todesfallleistung,IPR_BeitragsbefreiungAb,IPR_Sofortleistung) VALUES (@VID,@Person,@GarRente,@Beitragsschutz,@Todesfallleistung,@BeitragsbefreiungAb,@Sofortleistung)";

                Connection.ExecuteNonQueryEx(sql, Transaction,
                    "@VID", v.Id,
                    "@Person", v.Person,
                    "@GarRente", v.GarRente,
                    "@Beitragsschutz", v.Beitragsschutz,
                    "@Todesfallleistung", v.Todesfallleistung,
                    "@BeitragsbefreiungAb", v.BeitragsbefreiungAb,
                    "@Sofortleistung", v.Sofortleistung);
            }
        }
    }
}
