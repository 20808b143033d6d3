/*
 * Writes the type-specific detail record of a contract to the database. Each Save method first
 * runs a static Validate method, either its own or the shared date check. These throw
 * ValidationException with a field label and message, so a rejected DTO reaches no SQL in that
 * method. Each saver then runs a parameterized UPDATE keyed by the DTO's Id, using the shared
 * Connection and the same Transaction member. Some savers then call RebuildVersAnlagen with the
 * DTO's Fristigkeit, and SaveFLV passes its fund list to UpdateFLVZusaetze. SaveDEP also syncs the
 * depot position list with DEP_Positionen by deleting, updating and inserting rows, and it writes
 * new row IDs back into the DTO.
 */
using System;
using System.Data;
using System.Linq;
using BJ.DB;
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB;

public partial class VertragsService
{
    private partial class DetailsCreator
    {
        /// <summary>
        /// Only KV_VerspersonID is written and no validation runs first. The WHERE clause matches
        /// on KV_PoliceRef, so every VersKV row carrying that contract reference gets the same
        /// person.
        /// </summary>
        private void SaveKPZ(Alnolin.Agenta.Vertrag.KPZDto v)
        {
            const string sql =
                "Update VersKV SET KV_VerspersonID=@Versperson WHERE KV_PoliceRef=@VID";
            Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Versperson", v.VPID);
        }

        /// <summary>
        /// Writes the insured person and the seven benefit columns in one statement, keyed like
        /// SaveKPZ on KV_PoliceRef. There is no validation step, so the DTO values go to the
        /// database as they are.
        /// </summary>
        private void SaveKVP(Alnolin.Agenta.Vertrag.KVPDto v)
        {
            const string sql =
                "Update VersKV SET KV_VerspersonID=@Versperson,KV_Ambulant=@Ambulant,KV_Stationaer=@Stationaer,KV_Dental=@Dental,KV_Kur=@Kur,KV_KT=@KT,KV_KHT=@KHT,KV_Zusatz=@Zusatz WHERE KV_PoliceRef=@VID";
            Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Versperson", v.VPID, "@Ambulant", v.Ambulant,
                "@Stationaer", v.Stationaer, "@Dental", v.Dental, "@Kur", v.Kur, "@KT", v.KT, "@KHT", v.KHT, "@Zusatz",
                v.Zusatz);
        }

        /// <summary>
        /// Same statement and parameters as SaveKPZ, here taken from the KVA DTO: only the insured
        /// person column is set.
        /// </summary>
        private void SaveKVA(Alnolin.Agenta.Vertrag.KVADto v)
        {
            const string sql =
                "Update VersKV SET KV_VerspersonID=@Versperson WHERE KV_PoliceRef=@VID";
            Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Versperson", v.VPID);
        }

        /// <summary>
        /// The checks run in sequence and the first failure throws, so a DTO with several bad
        /// fields reports only the first one. The Dynamik check runs before all the others.
        /// </summary>
        private static void ValidateFLV(Alnolin.Agenta.Vertrag.FLVDto v)
        {
            ValidateBeitragsdynamik(v.Dynamik);

            // An empty surcharge passes through the HasValue guard. The remainder modulo 1 is the
            // fractional part: 2.5 % 1 = 0.5 is rejected, while 3 or 3.00 gives 0 and passes.
            if (v.BUZ_Risikozuschlag.HasValue && v.BUZ_Risikozuschlag.Value % 1 != 0)
            {
                throw new ValidationException("Risikozuschlag", "Risikozuschlag bitte in ganzen Prozenten angeben.");
            }

            ValidateVertragsdatum(v.BeitragBis, "Beitrag bis");
            ValidateVertragsdatum(v.RenteBegin, "Rente ab");
            ValidateVertragsdatum(v.RueckKaufDatum, "Wertungsdatum");
            ValidateVertragsdatum(v.BUZ_Risikozeit, "Risiko bis");
            ValidateVertragsdatum(v.BUZ_Leistungszeit, "Leistung bis");
        }

        /// <summary>
        /// A null date compared with the bound yields false (lifted comparison), so null passes.
        /// Only a set date earlier than 1 January 1753 is rejected: 31.12.1752 throws and
        /// 01.01.1753 itself passes. That bound is the lowest value SQL Server's datetime type
        /// accepts.
        /// </summary>
        private static void ValidateVertragsdatum(DateTime? datum, string feld)
        {
            if (datum < new DateTime(1753, 1, 1))
            {
                throw new ValidationException(feld, $"{feld} darf nicht vor dem 01.01.1753 liegen.");
            }
        }

        private void SaveFLV(Alnolin.Agenta.Vertrag.FLVDto v)
        {
            // Validation and the beneficiary check both come before the UPDATE, so a rejected DTO
            // leaves VersLV unchanged.
            ValidateFLV(v);
            // With nullable equality, a null BeguenstigtTod never equals a set Versperson. The
            // check fires only when both hold the same value, e.g. person 42 as insured and as
            // death beneficiary.
            if (v.Versperson.HasValue && v.Versperson == v.BeguenstigtTod)
            {
                throw new ValidationException("Todesfallbezug",
                    "Die versicherte Person darf nicht im Todesfall begünstigt sein.");
            }

            const string sql =
                "Update VersLV SET LV_TFSumme=@TFSumme,LV_Foerderungsart=@Foerderungsart,LV_VersPerson=@Versperson,LV_RenteBegin=@RenteBegin, LV_Dynamik=@Dynamik,LV_GesRente=@GesRente,LV_AblaufLst=@AblaufLst,LV_RueckKauf=@RueckKauf,LV_BUZ=@BUZ,LV_BeitragBis=@BeitragBis, LV_FondsTyp=@FondsTyp,LV_RueckKaufDatum=@RueckKaufDatum,LV_BeginnZahlung=@BeginnZahlung,LV_Rendite=@Rendite,LV_FondsName=@FondsName,LV_UZV=@UZV,LV_Verwendungszweck=@Verwendungszweck, LV_BUZ_Rente=@BUZ_Rente, LV_BUZ_Bfrei=@BUZ_Beitragsbefreiung, LV_BUZ_Risiko=@BUZ_Risikozuschlag, LV_BUZ_Beitragsanteil=@BUZ_Beitragsanteil, LV_BUZ_Vers=@BUZ_Risikozeit, LV_BUZ_Lst=@BUZ_Leistungszeit , LV_BeguenstigtLeben=@BeguenstigtLeben, LV_BeguenstigtTod=@BeguenstigtTod WHERE LV_PoliceRef=@VID";
            Connection.ExecuteNonQueryEx(sql, Transaction,
                "@VID", v.Id, "@BeguenstigtLeben", v.BeguenstigtLeben, "@BeguenstigtTod", v.BeguenstigtTod,
                "@Foerderungsart", v.Foerderungsart, "@TFSumme", v.TFSumme, "@Versperson", v.Versperson,
                "@RenteBegin", v.RenteBegin, "@Dynamik", v.Dynamik, "@GesRente", v.GesRente,
                "@AblaufLst", v.AblaufLst, "@RueckKauf", v.RueckKauf, "@BeitragBis", v.BeitragBis, "@FondsTyp",
                v.FondsTyp, "@RueckKaufDatum", v.RueckKaufDatum, "@BeginnZahlung", v.BeginnZahlung, "@Rendite",
                v.Rendite, "@FondsName", v.FondsName, "@Verwendungszweck", v.Verwendungszweck, "@UZV", v.UZV, "@BUZ",
                v.BUZ, "@BUZ_Rente", v.BUZ_Rente, "@BUZ_Beitragsbefreiung", v.BUZ_Beitragsbefreiung,
                "@BUZ_Risikozuschlag", v.BUZ_Risikozuschlag, "@BUZ_Beitragsanteil", v.BUZ_Beitragsanteil,
                "@BUZ_Risikozeit", v.BUZ_Risikozeit, "@BUZ_Leistungszeit", v.BUZ_Leistungszeit);

            // Runs after the VersLV update and receives the Transaction explicitly together with
            // the contract's Fonds list.
            UpdateFLVZusaetze(Transaction, v.Id, v.Fonds);
        }

        /// <summary>
        /// The four money and rate fields go through the shared cent check first. The unit and
        /// price fields follow with their own six-place rule, then the dates and text lengths. The
        /// first failure ends the method.
        /// </summary>
        private static void ValidateFonds(Alnolin.Agenta.Vertrag.FondsDto v)
        {
            ValidateCentbetrag(v.AnlAktWert, "Anlagewert");
            ValidateCentbetrag(v.Zinssatz, "Rendite");
            ValidateCentbetrag(v.Kontokosten, "Kontokosten");
            ValidateCentbetrag(v.Ausgabeauf, "Agio");

            // The three unit and price fields share one rule. They are checked in a loop over
            // (value, label) pairs so the exception names the field that failed.
            foreach (var (wert, feld) in new[]
                     {
                         (v.AnzAnteile, "Anteile"), (v.Kaufkurs, "Kaufkurs"), (v.AnteilPreis, "Kurs")
                     })
            {
                // Rounding to six places changes a value only if it has more places. For example,
                // 1.1234567 becomes 1.123457 and is rejected, while 1.1234560 equals its rounded
                // form and passes. Null values are skipped.
                if (wert is not null && decimal.Round(wert.Value, 6) != wert.Value)
                {
                    throw new ValidationException(feld, $"{feld} darf höchstens sechs Nachkommastellen enthalten.");
                }
            }

            ValidateVertragsdatum(v.BeitragBis, "Beitrag bis");
            ValidateVertragsdatum(v.AnlAktDatum, "Stichtag");
            ValidateTextLength(v.Vertragsnummer, 20, "Andere VSNR");
            ValidateTextLength(v.WKN, 6, "WKN");
            ValidateTextLength(v.ISIN, 20, "ISIN");
            ValidateTextLength(v.Anlageart, 30, "Anlageart");
            ValidateTextLength(v.Verwendungszweck, 30, "Verwendung");
        }

        private void SaveFonds(Alnolin.Agenta.Vertrag.FondsDto v)
        {
            // Validation runs first, so an invalid fund DTO changes neither SparteInvestment nor
            // the rebuilt data that follows.
            ValidateFonds(v);
            const string sql =
                "UPDATE SparteInvestment SET Vertragsnummer=@Vertragsnummer, Ausgabeauf=@Ausgabeauf, AnteilPreis=@AnteilPreis, Gesellschaften=@Gesellschaften, Anlageart=@Anlageart,Riester=@Riester,VWL=@VWL,BeitragBis=@BeitragBis,WKN=@WKN,ISIN=@ISIN,AnlAktDatum=@AnlAktDatum,AnlAktwert=@AnlAktwert,Kontokosten=@Kontokosten,Verwendungszweck=@Verwendungszweck,AnzAnteile=@AnzAnteile,Kaufkurs=@Kaufkurs,Zinssatz=@Zinssatz WHERE Vertraege=@VID";
            Connection.ExecuteNonQueryEx(sql, Transaction,
                "@VID", v.Id, "@Vertragsnummer", v.Vertragsnummer, "@AnteilPreis", v.AnteilPreis, "@Gesellschaften",
                v.Gesellschaften, "@Anlageart", v.Anlageart, "@Riester", v.Riester, "@Ausgabeauf", v.Ausgabeauf, "@VWL",
                v.VWL, "@BeitragBis", v.BeitragBis, "@WKN", v.WKN, "@ISIN", v.ISIN, "@AnlAktDatum", v.AnlAktDatum,
                "@AnlAktwert", v.AnlAktWert, "@Kontokosten", v.Kontokosten, "@Verwendungszweck", v.Verwendungszweck,
                "@AnzAnteile", v.AnzAnteile, "@Kaufkurs", v.Kaufkurs, "@Zinssatz", v.Zinssatz);

            // Called only after the SparteInvestment update has run, using the DTO's Fristigkeit.
            RebuildVersAnlagen(v.Id, v.Fristigkeit);
        }

        private static void ValidateZinsprodukt(Alnolin.Agenta.Vertrag.ZinsprodukteDto v)
        {
            ValidateCentbetrag(v.Zinssatz, "Rendite");
            ValidateCentbetrag(v.KostenKonto, "Kontoführungskosten");
            ValidateCentbetrag(v.BonusHoeheProz, "Bonushöhe in Prozent");
            ValidateTextLength(v.Anlageart, 30, "Anlagebezeichnung");
            ValidateTextLength(v.Verwendungszweck, 20, "Verwendung");
        }

        /// <summary>
        /// Writes to VermAnlagen keyed by VA_VPRef, the same table and key SaveBSV uses. Each
        /// method sets its own subset of columns.
        /// </summary>
        private void SaveZinsprodukt(Alnolin.Agenta.Vertrag.ZinsprodukteDto z)
        {
            ValidateZinsprodukt(z);
            const string sql =
                "UPDATE VermAnlagen SET VA_Riester=@Riester, VA_Anlageart=@Anlageart, VA_VWL=@VWL, VA_Spardauer=@Spardauer, VA_AktWert=@AktWert,VA_Zinssatz=@Zinssatz,VA_Zinsfest=@Zinsfest,VA_Nominal=@Nominal,VA_SparZiel=@SparZiel,VA_SparWunsch=@SparWunsch,VA_BonusArt=@BonusArt,VA_BonusArtEnde=@BonusArtEnde,VA_BonusHoehe=@BonusHoehe,VA_BonusHoeheProz=@BonusHoeheProz,VA_KostenKonto=@KostenKonto,VA_Verwendungszweck=@Verwendungszweck WHERE VA_VPRef=@VID";
            Connection.ExecuteNonQueryEx(sql, Transaction,
                "@VID", z.Id, "@Anlageart", z.Anlageart, "@Riester", z.Riester, "@VWL", z.VWL, "@Spardauer",
                z.Spardauer, "@AktWert", z.AktWert, "@Zinssatz", z.Zinssatz, "@Zinsfest", z.Zinsfest, "@Nominal",
                z.Nominal, "SparZiel", z.SparZiel, "@SparWunsch", z.SparWunsch, "@BonusArt", z.BonusArt, "@BonusArtEnde",
                z.BonusArtEnde, "@BonusHoehe", z.BonusHoehe, "@BonusHoeheProz", z.BonusHoeheProz, "@KostenKonto",
                z.KostenKonto, "@Verwendungszweck", z.Verwendungszweck);

            RebuildVersAnlagen(z.Id, z.Fristigkeit);
        }

        /// <summary>
        /// Checks the five dates, then the three cent-based amounts, then the payout sum. The
        /// payout sum gets both a decimal-place check and an explicit magnitude bound.
        /// </summary>
        private static void ValidateBSD(Alnolin.Agenta.Vertrag.BSDDto v)
        {
            ValidateVertragsdatum(v.Auszahlung, "Auszahlungsdatum");
            ValidateVertragsdatum(v.Zum, "Restschuld zum");
            ValidateVertragsdatum(v.TilgBeginn, "Tilgungsbeginn");
            ValidateVertragsdatum(v.TilgPauseVon, "Tilgungspause ab");
            ValidateVertragsdatum(v.TilgPauseBis, "Tilgungspause bis");
            ValidateCentbetrag(v.Nominal, "Nominalzins");
            ValidateCentbetrag(v.RatenPa, "Annuität");
            ValidateCentbetrag(v.KostenKontoSonstige, "Sonstige Kosten");
            ValidateZweiNachkommastellen(v.Auszahlungssumme, "Auszahlungssumme");
            // Null matches neither pattern and passes. The bounds are exclusive: 9_999_999_999.99
            // passes, while 10_000_000_000 and -10_000_000_000 are rejected, which limits the sum
            // to ten digits before the comma.
            if (v.Auszahlungssumme is <= -10_000_000_000m or >= 10_000_000_000m)
            {
                throw new ValidationException("Auszahlungssumme",
                    "Auszahlungssumme darf höchstens zehn Stellen vor dem Komma enthalten.");
            }
        }

        private void SaveBSD(Alnolin.Agenta.Vertrag.BSDDto v)
        {
            // No RebuildVersAnlagen call follows this update; only Verbindlichkeit is written.
            ValidateBSD(v);
            const string sql =
                "Update Verbindlichkeit SET VK_Auszahlung=@Auszahlung,VK_KreditSumme=@KreditSumme,VK_Nominal=@Nominal,VK_ZinsFest=@ZinsFest,VK_TilgSatz=@TilgSatz,VK_TilgBeginn=@TilgBeginn,VK_TilgPauseVon=@TilgPauseVon,VK_TilgPauseBis=@TilgPauseBis,VK_Auszahlungssumme=@Auszahlungssumme,VK_Zinssatz=@Zinssatz,VK_ZinsFestZeit=@ZinsFestZeit,VK_Zum=@Zum,VK_TilgVerrechnung=@TilgVerrechnung,VK_Restschuld=@Restschuld,VK_DisagioTyp=@DisagioTyp,VK_Verwendung=@Verwendung,VK_KostenKontoSonstige=@KostenKontoSonstige,VK_KostenKonto=@KostenKonto,VK_Disagio=@Disagio,VK_Raten_pa=@RatenPa WHERE VK_VPRef=@VID";
            Connection.ExecuteNonQueryEx(sql, Transaction,
                "@VID", v.Id, "@Auszahlung", v.Auszahlung, "@KreditSumme", v.KreditSumme, "@Nominal", v.Nominal,
                "@ZinsFest", v.ZinsFest, "@TilgSatz", v.TilgSatz, "@TilgBeginn", v.TilgBeginn, "@TilgPauseVon",
                v.TilgPauseVon, "@TilgPauseBis",
                v.TilgPauseBis, "@Auszahlungssumme", v.Auszahlungssumme, "@Zinssatz", v.Zinssatz, "@ZinsFestZeit",
                v.ZinsFestZeit, "@Zum", v.Zum, "@TilgVerrechnung", v.TilgVerrechnung, "@Restschuld", v.Restschuld,
                "@DisagioTyp",
                v.DisagioTyp, "@Verwendung", v.Verwendung, "@KostenKontoSonstige", v.KostenKontoSonstige, "@KostenKonto",
                v.KostenKonto, "@Disagio", v.Disagio, "@RatenPa", v.RatenPa);
        }

        /// <summary>
        /// Two dates and three rates or amounts. The checks stop at the first field that fails.
        /// </summary>
        private static void ValidateBSV(Alnolin.Agenta.Vertrag.BSVDto v)
        {
            ValidateVertragsdatum(v.Zuteilung, "Zuteilungsdatum");
            ValidateVertragsdatum(v.AktWertper, "Guthaben per");
            ValidateCentbetrag(v.Zinssatz, "Guthabenzins");
            ValidateCentbetrag(v.Darlehnzins, "Darlehenzins");
            ValidateCentbetrag(v.KostenKonto, "Kontoführung");
        }

        private void SaveBSV(Alnolin.Agenta.Vertrag.BSVDto v)
        {
            // Validation precedes both the VermAnlagen update and the rebuild, which runs with the
            // DTO's Fristigkeit.
            ValidateBSV(v);
            const string sql =
                "Update VermAnlagen SET VA_SparZiel=@SparZiel,VA_Baupraemie=@Baupraemie,VA_Zinssatz=@Zinssatz,VA_MinSparLeistung=@MinSparLeistung,VA_AktWert=@AktWert,VA_Zuteilung=@Zuteilung,VA_KostenKonto=@KostenKonto,VA_Verwendungszweck=@Verwendungszweck,VA_Darlehnzins=@Darlehnzins,VA_VWL=@VWL,VA_AktWertper=@AktWertper,VA_KostenAbschl=@KostenAbschl,VA_KostenSonst=@KostenSonst WHERE VA_VPRef=@VID";
            Connection.ExecuteNonQueryEx(sql, Transaction,
                "@VID", v.Id, "@SparZiel", v.SparZiel, "@VWL", v.VWL, "@Baupraemie", v.Baupraemie, "@Zinssatz",
                v.Zinssatz, "@MinSparLeistung", v.MinSparLeistung, "@AktWert", v.AktWert, "@Zuteilung", v.Zuteilung,
                "@KostenKonto", v.KostenKonto, "@Verwendungszweck", v.Verwendungszweck, "@Darlehnzins", v.Darlehnzins,
                "@AktWertper", v.AktWertper, "@KostenAbschl", v.KostenAbschl, "@KostenSonst", v.KostenSonst);

            RebuildVersAnlagen(v.Id, v.Fristigkeit);
        }

        /// <summary>
        /// The two text fields have different limits: 20 characters for Verwendungszweck and 30 for
        /// SonstVerw.
        /// </summary>
        private static void ValidateBET(Alnolin.Agenta.Vertrag.BETDto v)
        {
            ValidateCentbetrag(v.Rentenauszahlung, "Rentenauszahlung");
            ValidateTextLength(v.Verwendungszweck, 20, "Verwendung");
            ValidateTextLength(v.SonstVerw, 30, "SonstVerw");
        }

        private void SaveBET(Alnolin.Agenta.Vertrag.BETDto v)
        {
            // The versbet row is found by the Vertraege column. The rebuild runs only after that
            // update.
            ValidateBET(v);
            const string sql =
                "UPDATE versbet SET Verwendungszweck=@Verwendungszweck, Steuerfrei=@Steuerfrei, SonstVerw=@SonstVerw, Rentenauszahlung=@Rentenauszahlung WHERE Vertraege=@VID";
            Connection.ExecuteNonQueryEx(sql, Transaction,
                "@VID", v.Id, "@Verwendungszweck", v.Verwendungszweck, "@Steuerfrei", v.Steuerfrei, "@SonstVerw",
                v.SonstVerw, "@Rentenauszahlung", v.Rentenauszahlung);
            RebuildVersAnlagen(v.Id, v.Fristigkeit);
        }

        /// <summary>
        /// The range check runs before the decimal-place check, so 100.001 is reported as too large
        /// rather than as too precise.
        /// </summary>
        private static void ValidateDEP(Alnolin.Agenta.Vertrag.DEPDto v)
        {
            // A null surcharge compares false and passes. This check sets only an upper bound, so
            // any value up to and including 99.99 gets past it.
            if (v.Ausgabeaufschlag > 99.99m)
            {
                throw new ValidationException("Ausgabeaufschlag",
                    "Ausgabeaufschlag darf höchstens 99,99 Prozent betragen.");
            }

            ValidateZweiNachkommastellen(v.Ausgabeaufschlag, "Ausgabeaufschlag");
            ValidateZweiNachkommastellen(v.Rendite, "Rendite");
            ValidateCentbetrag(v.Lfd_Beitrag, "Laufender Beitrag");
            ValidateVertragsdatum(v.Auszahlungsplan_LiquiVon, "Auszahlungsplan von");
            ValidateVertragsdatum(v.Auszahlungsplan_LiquiBis, "Auszahlungsplan bis");
            ValidateTextLength(v.Verwendungszweck, 30, "Verwendung");
            // A null list is treated as empty and no position checks run. SaveDEP then also leaves
            // the stored positions untouched.
            foreach (var position in v.DepPositionen ?? [])
            {
                ValidateTextLength(position.WKN, 6, "WKN");
                ValidateTextLength(position.ISIN, 12, "ISIN");
                ValidateTextLength(position.Name, 120, "Fondsname");
                ValidateTextLength(position.Waehrung, 3, "Währung");
                // Anteilspreis alone may be null. Anteile, Wert and WertDatum must be set on every
                // position before their ranges are checked.
                if (position.Anteile is null || position.Wert is null || position.WertDatum is null)
                {
                    throw new ValidationException("Depotposition",
                        "Anteile, Wert und Bewertungsdatum müssen je Position angegeben werden.");
                }

                ValidateDepotzahl(position.Anteile, "Anteile");
                ValidateDepotzahl(position.Anteilspreis, "Anteilspreis");
                ValidateDepotzahl(position.Wert, "Wert");
                ValidateVertragsdatum(position.WertDatum, "Bewertungsdatum");
            }
        }

        private static void ValidateDepotzahl(decimal? zahl, string feld)
        {
            // Relational patterns do not match null, so a null value passes both checks. For
            // example, 1_000_000_000_000 or -0.01 is rejected, while 999999999999.9999 passes.
            if (zahl is < 0 or > 999999999999.9999m)
            {
                throw new ValidationException(feld, $"{feld} muss zwischen 0 und 999999999999,9999 liegen.");
            }

            // Allows up to four decimal places: 12.34567 rounds to 12.3457 and is rejected, while
            // 12.3456 passes.
            if (zahl is not null && decimal.Round(zahl.Value, 4) != zahl.Value)
            {
                throw new ValidationException(feld, $"{feld} darf höchstens vier Nachkommastellen enthalten.");
            }
        }

        private void SaveDEP(Alnolin.Agenta.Vertrag.DEPDto v)
        {
            ValidateDEP(v);
            // The rebuild runs right after validation, before any depot table is touched.
            RebuildVersAnlagen(v.Id, v.Fristigkeit);
            // IDs are joined as they stand, including 0 for positions not stored yet. IDs 5, 0 and
            // 7 give "5,0,7", so the delete keeps rows 5 and 7 and removes every other position of
            // the contract.
            var positionIDs = string.Join(",", v.DepPositionen?.Select(p => p.ID) ?? []);
            // This delete must run before the inserts below. Rows inserted afterwards get IDs that
            // are not in positionIDs, so running it later would delete them again. An empty list
            // drops the NOT IN clause, so every position of the contract is removed; without a
            // list (null) the stored positions stay, as below. The list holds only integer IDs,
            // so joining them into the SQL text cannot break the statement.
            if (v.DepPositionen != null)
            {
                Connection.ExecuteNonQueryEx(
                    "DELETE FROM DEP_Positionen WHERE Vertraege=@VID" +
                    (positionIDs.Length == 0 ? "" : " AND ID NOT IN (" + positionIDs + ")"),
                    Transaction,
                    "@VID", v.Id);
            }
            // The update also filters on Vertraege, so an ID that belongs to another contract
            // matches no row and changes nothing.
            const string sqlDepPos =
                "UPDATE DEP_Positionen SET WKN=@WKN, ISIN=@ISIN, Name=@Name, Anteile=@Anteile, Anteilspreis=@Anteilspreis, Waehrung=@Waehrung, Wert=@Wert, WertDatum=@WertDatum, Updatedatum=GETDATE(), Username=@Username WHERE ID=@ID AND Vertraege=@VID";
            // The trailing SELECT SCOPE_IDENTITY() returns the identity value this INSERT
            // generated, and the loop reads that value back as the new position ID.
            const string sqlDepPosNew =
                "INSERT INTO DEP_Positionen (Vertraege, WKN, ISIN, Name, Anteile, Anteilspreis, Waehrung, Wert, WertDatum, Updatedatum, Username)" +
                "VALUES (@VID, @WKN, @ISIN, @Name, @Anteile, @Anteilspreis, @Waehrung, @Wert, @WertDatum, CURRENT_TIMESTAMP, @Username); SELECT SCOPE_IDENTITY();";
            const string sqlDEP =
                "Update VersDEP SET VN2=@VN2, Ausgabeaufschlag=@Ausgabeaufschlag, Rendite=@Rendite, Lfd_Beitrag=@Lfd_Beitrag, Lfd_Zahlweise=@Lfd_Zahlweise, Verwendungszweck=@Verwendungszweck, SonstVerw=@SonstVerw, Auszahlungsplan_LiquiBis=@LiquiBis, Auszahlungsplan_LiquiVon=@LiquiVon WHERE Vertraege=@VID";
            // Unbekannt and UNDEFINED are stored as NULL. Any other Zahlweise is stored as the one-character
            // string of its enum value.
            Connection.ExecuteNonQueryEx(sqlDEP, Transaction,
                "@VID", v.Id, "@VN2", v.VN2, "@Ausgabeaufschlag", v.Ausgabeaufschlag, "@Rendite", v.Rendite,
                "@Lfd_Beitrag", v.Lfd_Beitrag,
                "@Lfd_Zahlweise", v.Lfd_Zahlweise is Alnolin.Agenta.Shared.Zahlweisen.Unbekannt or Alnolin.Agenta.Shared.Zahlweisen.UNDEFINED
                    ? null
                    : ((char)v.Lfd_Zahlweise).ToString(), "@Verwendungszweck", v.Verwendungszweck, "@SonstVerw",
                v.SonstVerw, "@LiquiBis", v.Auszahlungsplan_LiquiBis, "@LiquiVon", v.Auszahlungsplan_LiquiVon);

            // A null list skips both updates and inserts, matching the skipped delete above, so
            // the stored positions stay as they are.
            if (v.DepPositionen != null)
            {
                foreach (var p in v.DepPositionen)
                {
                    // A default (0) ID marks a position that is not yet stored and leads to an
                    // insert. Any other ID updates that row in place.
                    if (p.ID != default)
                    {
                        Connection.ExecuteNonQueryEx(sqlDepPos, Transaction,
                            "@ID", p.ID, "@VID", v.Id, "@WKN", p.WKN, "@ISIN", p.ISIN, "@Name", p.Name, "@Anteile",
                            p.Anteile, "@Anteilspreis", p.Anteilspreis, "@Waehrung", p.Waehrung, "@Wert", p.Wert,
                            "@WertDatum", p.WertDatum, "@Username", Username);
                    }
                    else
                    {
                        // The new ID is written back into the DTO. A repeated save with the same
                        // object then updates this row instead of inserting it again, and the row
                        // is kept by the NOT IN list of the next delete.
                        p.ID = Convert.ToInt32(Connection.ExecuteEx(sqlDepPosNew, Transaction,
                            "@VID", v.Id, "@WKN", p.WKN, "@ISIN", p.ISIN, "@Name", p.Name, "@Anteile", p.Anteile,
                            "@Anteilspreis", p.Anteilspreis, "@Waehrung", p.Waehrung, "@Wert", p.Wert, "@WertDatum",
                            p.WertDatum, "@Username", Username));
                    }
                }
            }
        }

        private void SaveDVM(Alnolin.Agenta.Vertrag.DVMDto v)
        {
            // Both dates may be null; only a set date before the bound stops the update.
            ValidateVertragsdatum(v.Datenverwendung, "Datenverwendung");
            ValidateVertragsdatum(v.Kommunikation, "Kommunikation");
            const string sql =
                "Update VersVM SET VM_Datenverwendung=@Datenverwendung,VM_Kommunikation=@Kommunikation WHERE VM_PoliceRef=@VID";
            Connection.ExecuteNonQueryEx(sql, Transaction,
                "@VID", v.Id,
                "@Datenverwendung", v.Datenverwendung, "@Kommunikation", v.Kommunikation);
        }

        /// <summary>
        /// Validates the five dates first, then the three rates with an eight-digit integer limit.
        /// It then checks the payout sum against two decimals and ten integer digits, and last the
        /// three text lengths.
        /// </summary>
        private static void ValidateFIZ(Alnolin.Agenta.Vertrag.FIZDto v)
        {
            ValidateVertragsdatum(v.Auszahlung, "Auszahlungsdatum");
            ValidateVertragsdatum(v.TilgBeginn, "Tilgungsbeginn");
            ValidateVertragsdatum(v.TilgPauseVon, "Tilgungspause ab");
            ValidateVertragsdatum(v.TilgPauseBis, "Tilgungspause bis");
            ValidateVertragsdatum(v.Zum, "Restschuld zum");

            foreach (var (wert, feld) in new[]
                     {
                         (v.Nominal, "Nominalzins"),
                         (v.RatenPa, "Annuität"),
                         (v.KostenKontoSonstige, "Sonstige Kosten")
                     })
            {
                ValidateCentbetrag(wert, feld);
                // Null compares false and passes. For example, 99_999_999.99 passes and
                // 100_000_000.00 is rejected, so at most eight digits stand before the comma. This
                // check runs after the cent check for the same field.
                if (wert > 99_999_999.99m)
                {
                    throw new ValidationException(feld, $"{feld} darf höchstens acht Stellen vor dem Komma enthalten.");
                }
            }

            ValidateZweiNachkommastellen(v.Auszahlungssumme, "Auszahlungssumme");
            // The same exclusive bound as in ValidateBSD: magnitudes of 10_000_000_000 or more are
            // rejected, and null passes.
            if (v.Auszahlungssumme is <= -10_000_000_000m or >= 10_000_000_000m)
            {
                throw new ValidationException("Auszahlungssumme",
                    "Auszahlungssumme darf höchstens zehn Stellen vor dem Komma enthalten.");
            }

            ValidateTextLength(v.TilgVerrechnung, 30, "Tilgungsverrechnung");
            ValidateTextLength(v.DisagioTyp, 30, "Verteilung");
            ValidateTextLength(v.Verwendung, 50, "Verwendung");
        }
    }
}
