/*
 * Reads a customer's detail data from the database and turns it into transfer objects. Private
 * loaders take a comma-separated list of customer IDs (bank accounts and communications) or person
 * IDs (every other table), clean the list, and run one IN query per table, so a single round trip
 * covers many people. The resulting DataTables go to the static Map methods, which pick the row
 * for one person ID and copy its columns into a DTO, or return null when that person has no row.
 * Retirement attitudes need two tables, the attitudes and their allocation rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Shared;
using BJ.DB;

namespace Alnolin.Agenta.DB
{
    public partial class KundenService : DataService<KundenDto>, IKundenService
    {
        /// <summary>
        /// Keeps only list entries that parse as plain decimals (an optional leading sign and
        /// decimal point, invariant culture, no exponent or grouping), because the result is pasted
        /// straight into SQL IN clauses. Example: "12, 7x, -3.5" splits into "12", "7x", "-3.5";
        /// "7x" fails to parse, so the result is "12,-3.5". If no entry survives, the result is
        /// empty.
        /// </summary>
        private static string SanitizeIdList(string idList)
        {
            // A null input becomes an empty string, but whitespace-only input is returned
            // unchanged.
            if (string.IsNullOrWhiteSpace(idList))
            {
                return idList ?? string.Empty;
            }

            // Entries are trimmed first because the parse styles do not allow surrounding white
            // space; an entry with inner spaces such as "1 2" is still dropped.
            var ids = idList.Split(',')
                .Select(s => s.Trim())
                .Where(s => decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _));
            return string.Join(",", ids);
        }

        /// <summary>
        /// Selects bank accounts by customer ID, not person ID. Blank or padded BIC values come
        /// back as NULL, and Bank falls back to Kreditinstitut when Bank is NULL or empty; both go
        /// through varchar(max) so text-typed columns can be compared.
        /// </summary>
        private async Task<DataTable> LoadBankAccounts(string strKIDListe)
        {
            return await Connection.FillAsync("SELECT ID, IBAN, NULLIF(LTRIM(RTRIM(BIC)), '') AS BIC, ISNULL(NULLIF(CONVERT(varchar(max), Bank), ''), CONVERT(varchar(max), Kreditinstitut)) AS Bank, Kontoinhaber AS Inhaber, Verwendungszweck, Kommentar, Freistellungsauftrag, Hauptbankverbindung, Person FROM KUBankverbindung WHERE Kunden IN (" + SanitizeIdList(strKIDListe) + ")");
        }

        /// <summary>
        /// Selects communication entries by customer ID. The inner join to Person drops entries
        /// whose Person has no matching row, and PersonID comes from that join.
        /// </summary>
        private async Task<DataTable> LoadCommunications(string strKIDListe)
        {
            // Art and Nummer are trimmed and never NULL. Newsletter becomes 1 for any non-empty
            // value and 0 otherwise, and the three flag columns turn NULL into 0, so readers
            // always get a value.
            return await Connection.FillAsync("SELECT kuk.ID, RTRIM(LTRIM(ISNULL(kuk.Art, ''))) As Art, RTRIM(LTRIM(ISNULL(kuk.Nummer, ''))) As Nummer, kuk.Bemerkung, p.ID As PersonID, CASE WHEN ISNULL(kuk.Newsletter, '') != '' THEN 1 ELSE 0 END As Newsletter, ISNULL(kuk.Korrespondenz, 0) As Kundenkorrespondenz, ISNULL(kuk.Datenaustauschordner, 0) As Datenaustauschordner, ISNULL(kuk.Rueckruf, 0) As DringendeRueckfragen FROM KUKommunikation kuk INNER JOIN Person p ON p.ID = kuk.Person WHERE kuk.Kunden IN (" + SanitizeIdList(strKIDListe) + ")");
        }

        /// <summary>
        /// Yields the columns MapIncome reads, with the Person column used there to pick a person's
        /// row.
        /// </summary>
        private async Task<DataTable> LoadIncomes(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT ID, Person, EI_EinkBrutto_pm, EI_AnzahlGehalt, EI_SozEink_pa, EI_Gehaltsfortzahlung, EI_EinkBrutto_pa, EI_Berechnungsgrundlage, EI_EinkNetto_pm, EI_EinkzuVerJahr_pa FROM Einnahmen e WHERE e.Person IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        /// <summary>
        /// The key column is AusgabenId, not ID; MapExpenses reads it under that name.
        /// </summary>
        private async Task<DataTable> LoadExpenses(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT AusgabenId, Person, AU_Kaltmiete, AU_Wasser, AU_Heizung, AU_Strom, AU_Neuanschaffung, AU_Nebenkosten, AU_TelefonFest, AU_TelefonMobil, AU_Internet, AU_Fernsehgebuehren, AU_PayTV, AU_Kabel, AU_NeuanschaffungenTele, AU_Nahrung, AU_Shopping, AU_Restaurantbesuche, AU_Freizeit, AU_Sport, AU_Urlaub, AU_Gesundheit, AU_Bildung, AU_Kinderbetreuung, AU_Kinderfreizeit, AU_Ausbildung, AU_AutoVerkehr, AU_Ruecklagen, AU_SonstArt, AU_OEPNV, AU_Leasing, AU_Unterhalt, AU_FahrzeugFinanzierung, AU_Sparvertraege, AU_Versicherungsbeitraege FROM Ausgaben a WHERE a.Person IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        /// <summary>
        /// Yields the columns MapTaxes reads; the tax identification number arrives as TIN.
        /// </summary>
        private async Task<DataTable> LoadTaxes(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT ID, Person, Steuernummer, TIN, Steuerklasse, Finanzamt, Kinderfreibetrag, Steuerberater, Steuerberaterhausnummer, SteuerberaterPLZ, SteuerberaterOrt, SteuerberaterTelefon, SteuerberaterHandy, SteuerberaterFax, SteuerberaterMail, SteuerberaterWebsite, Steuerberaterstrasse FROM Steuern s WHERE s.Person IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        /// <summary>
        /// Goes through the risk service instead of SQL, so IDs here are a list of decimals and
        /// need no cleaning.
        /// </summary>
        private async Task<List<Risiken>> LoadRisks(List<decimal> risikenIds)
        {
            return await risikenService.Get(risikenIds.ToArray());
        }

        /// <summary>
        /// Loads every column, so MapProvisionGoals depends on the table's own column names.
        /// </summary>
        private async Task<DataTable> LoadProvisionGoals(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT * FROM Versorgungsziele v WHERE v.Person IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        /// <summary>
        /// The person key in this table is ZW_PersonID, which MapGoalWish filters on as well.
        /// </summary>
        private async Task<DataTable> LoadGoalWishes(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT * FROM ZielWunsch w WHERE w.ZW_PersonID IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        private async Task<DataTable> LoadInvestmentAttitudesEo(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT * FROM AnlagementalitaetEO WHERE Person IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        private async Task<DataTable> LoadRealEstateAttitudes(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT * FROM Immobilienmentalitaet WHERE Person IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        private async Task<DataTable> LoadInvestmentAttitudes(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT * FROM Anlagementalitaet WHERE Person IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        private async Task<DataTable> LoadRetirementAttitudes(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT * FROM AnlagementalitaetRuhestand WHERE Person IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        /// <summary>
        /// Fetches allocation rows for retirement attitudes. The join to the parent table allows
        /// filtering by person, and the AnlagementalitaetRuhestand column carries the parent ID
        /// that MapRetirementAttitude matches against.
        /// </summary>
        private async Task<DataTable> LoadRetirementAllocations(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT s.AnlagementalitaetRuhestand, s.Anlageschwerpunkte, s.Aufteilung FROM AnlagementalitaetRuhestand_Anlageschwerpunkt s JOIN AnlagementalitaetRuhestand r ON r.ID = s.AnlagementalitaetRuhestand WHERE r.Person IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        private async Task<DataTable> LoadGoalAssets(string strPIDListe)
        {
            return await Connection.FillAsync("SELECT * FROM ZielVermoegen WHERE PersonID IN (" + SanitizeIdList(strPIDListe) + ")");
        }

        /// <summary>
        /// Builds the income object for one person from the table LoadIncomes returns. Each value
        /// is read with GetSafe and a default of zero.
        /// </summary>
        internal static Einnahmen MapIncome(decimal PID, DataTable dtE)
        {
            // DataTable.Select evaluates a filter expression in memory; when several rows match,
            // only the first is used.
            DataRow row = dtE.Select($"Person = {PID}").FirstOrDefault();
            if (row != null)
            {
                return new Einnahmen
                {
                    NettoMonatlich = row.GetSafe<decimal>("EI_EinkNetto_pm", 0m),
                    BruttoMonatlich = row.GetSafe<decimal>("EI_EinkBrutto_pm", 0m),
                    BruttoJaehrlich = row.GetSafe<decimal>("EI_EinkBrutto_pa", 0m),
                    Gehaltsfortzahlung = row.GetSafe<decimal>("EI_Gehaltsfortzahlung", 0m),
                    AnzahlGehaelter = row.GetSafe<decimal>("EI_AnzahlGehalt", 0m),
                    Berechnungsgrundlage = row.GetSafe<decimal>("EI_Berechnungsgrundlage", 0m),
                    ID = row.GetSafe<int>("ID", 0),
                    SozVerspflichtigesEinkommen = row.GetSafe<decimal>("EI_SozEink_pa", 0m),
                    ZuVersteuerndesEinkommen = row.GetSafe<decimal>("EI_EinkzuVerJahr_pa", 0m)
                };
            }
            // Null means the person has no income row, which callers can tell apart from a row
            // full of zeros.
            return null;
        }

        /// <summary>
        /// Copies the expense columns of the person's first row into an Ausgaben object, or returns
        /// null when no row exists. Several properties take columns with different names, shown
        /// below.
        /// </summary>
        internal static Ausgaben MapExpenses(decimal PID, DataTable dtA)
        {
            Ausgaben expenses = new Ausgaben();
            DataRow row = dtA.Select($"Person = {PID}").FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            // The ID comes from AusgabenId because this table has no ID column in the loader's
            // query.
            expenses.ID = row.GetSafe<int>("AusgabenId", 0);
            expenses.Kaltmiete = row.GetSafe<decimal>("AU_Kaltmiete", 0m);
            expenses.Wasser = row.GetSafe<decimal>("AU_Wasser", 0m);
            expenses.Heizung = row.GetSafe<decimal>("AU_Heizung", 0m);
            expenses.Strom = row.GetSafe<decimal>("AU_Strom", 0m);
            expenses.Neuanschaffung = row.GetSafe<decimal>("AU_Neuanschaffung", 0m);
            expenses.Nebenkosten = row.GetSafe<decimal>("AU_Nebenkosten", 0m);
            expenses.TelefonFest = row.GetSafe<decimal>("AU_TelefonFest", 0m);
            expenses.TelefonMobil = row.GetSafe<decimal>("AU_TelefonMobil", 0m);
            expenses.Internet = row.GetSafe<decimal>("AU_Internet", 0m);
            expenses.Fernsehgebuehren = row.GetSafe<decimal>("AU_Fernsehgebuehren", 0m);
            expenses.PayTV = row.GetSafe<decimal>("AU_PayTV", 0m);
            expenses.Kabel = row.GetSafe<decimal>("AU_Kabel", 0m);
            expenses.NeuanschaffungTele = row.GetSafe<decimal>("AU_NeuanschaffungenTele", 0m);
            // AU_Nahrung feeds EinkaeufeErnaehrung, and further down AU_Freizeit feeds Kultur and
            // AU_AutoVerkehr feeds Kraftstoff.
            expenses.EinkaeufeErnaehrung = row.GetSafe<decimal>("AU_Nahrung", 0m);
            expenses.Shopping = row.GetSafe<decimal>("AU_Shopping", 0m);
            expenses.Restaurantbesuche = row.GetSafe<decimal>("AU_Restaurantbesuche", 0m);
            expenses.Kultur = row.GetSafe<decimal>("AU_Freizeit", 0m);
            expenses.Sport = row.GetSafe<decimal>("AU_Sport", 0m);
            expenses.ReisenUndUrlaub = row.GetSafe<decimal>("AU_Urlaub", 0m);
            expenses.Gesundheit = row.GetSafe<decimal>("AU_Gesundheit", 0m);
            expenses.Bildung = row.GetSafe<decimal>("AU_Bildung", 0m);
            expenses.Kinderbetreuung = row.GetSafe<decimal>("AU_Kinderbetreuung", 0m);
            expenses.Kinderfreizeit = row.GetSafe<decimal>("AU_Kinderfreizeit", 0m);
            expenses.Ausbildung = row.GetSafe<decimal>("AU_Ausbildung", 0m);
            expenses.Kraftstoff = row.GetSafe<decimal>("AU_AutoVerkehr", 0m);
            expenses.Ruecklagen = row.GetSafe<decimal>("AU_Ruecklagen", 0m);
            expenses.OeffentlicheVerkehrsmittel = row.GetSafe<decimal>("AU_OEPNV", 0m);
            // AU_Leasing goes into Finanzierung, AU_FahrzeugFinanzierung into Zahlungsart, and
            // AU_Versicherungsbeitraege into VersicherungsSummen.
            expenses.Finanzierung = row.GetSafe<decimal>("AU_Leasing", 0m);
            expenses.Zahlungsart = row.GetSafe<decimal>("AU_FahrzeugFinanzierung", 0m);
            expenses.Sparvertraege = row.GetSafe<decimal>("AU_Sparvertraege", 0m);
            expenses.VersicherungsSummen = row.GetSafe<decimal>("AU_Versicherungsbeitraege", 0m);
            expenses.Unterhaltszahlungen = row.GetSafe<decimal>("AU_Unterhalt", 0m);
            return expenses;
        }

        /// <summary>
        /// Fills a Steuern object from the person's first tax row; numbers go through GetSafe, and
        /// text columns through ToStringSafe with an empty-string default.
        /// </summary>
        internal static Steuern MapTaxes(decimal PID, DataTable dtS)
        {
            Steuern taxes = new Steuern();
            DataRow row = dtS.Select($"Person = {PID}").FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            taxes.ID = row.GetSafe<decimal>("ID", 0m);
            taxes.Steuerklasse = row.GetSafe<int>("Steuerklasse", 0);
            taxes.Steuernummer = row["Steuernummer"].ToStringSafe("");
            // The property Steueridentifikationsnummer is fed from the TIN column.
            taxes.Steueridentifikationsnummer = row["TIN"].ToStringSafe("");
            taxes.Finanzamt = row["Finanzamt"].ToStringSafe("");
            taxes.SteuerberaterName = row["Steuerberater"].ToStringSafe("");
            taxes.SteuerberaterStrasse = row["Steuerberaterstrasse"].ToStringSafe("");
            taxes.SteuerberaterHausnummer = row["Steuerberaterhausnummer"].ToStringSafe("");
            taxes.SteuerberaterPostleitzahl = row["SteuerberaterPLZ"].ToStringSafe("");
            taxes.SteuerberaterOrt = row["SteuerberaterOrt"].ToStringSafe("");
            taxes.SteuerberaterTelefon = row["SteuerberaterTelefon"].ToStringSafe("");
            taxes.SteuerberaterFax = row["SteuerberaterFax"].ToStringSafe("");
            taxes.SteuerberaterEMail = row["SteuerberaterMail"].ToStringSafe("");
            taxes.SteuerberaterHandy = row["SteuerberaterHandy"].ToStringSafe("");
            taxes.SteuerberaterWebsite = row["SteuerberaterWebsite"].ToStringSafe("");
            taxes.Kinderfreibetrag = row.GetSafe<decimal>("Kinderfreibetrag", 0m);
            return taxes;
        }

        /// <summary>
        /// Maps the person's provision-goals row. It writes into Prios, the goal objects and
        /// Auszahlung without creating them, so the VersorgungszieleDto constructor must set them
        /// up.
        /// </summary>
        internal static VersorgungszieleDto MapProvisionGoals(decimal PID, DataTable dtV)
        {
            VersorgungszieleDto goals = new VersorgungszieleDto();
            DataRow row = dtV.Select($"Person = {PID}").FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            goals.ID = row.GetSafe<decimal>("ID", 0m);
            goals.Bemerkung = row["Bemerkung"].ToStringSafe("");
            // Priority column names differ from the properties; for example, Prio_Hinterbliebenen
            // feeds Hinterbliebene and Prio_Pflegefallabsicherung feeds Pflegefall.
            goals.Prios.Krankheit = row.GetSafe<int>("Prio_Krankheit", 0);
            goals.Prios.Hinterbliebene = row.GetSafe<int>("Prio_Hinterbliebenen", 0);
            goals.Prios.Ruhestand = row.GetSafe<int>("Prio_Ruhestand", 0);
            goals.Prios.Berufsunfaehigkeit = row.GetSafe<int>("Prio_Berufsunfaehigkeit", 0);
            goals.Prios.Pflegefall = row.GetSafe<int>("Prio_Pflegefallabsicherung", 0);
            goals.Prios.Unfall = row.GetSafe<int>("Prio_Unfall", 0);
            // The monthly need and rate are set through a cast to Versorgungsziel; if a goal
            // object is not a Versorgungsziel, the cast throws InvalidCastException.
            goals.KVBeitrag = row.GetSafe<decimal>("KVBeitragRente", 0m);
            ((Versorgungsziel)goals.Krankheit).BedarfMtl = row.GetSafe<decimal>("ZieleinkommenKV", 0m);
            ((Versorgungsziel)goals.Krankheit).RateMtl = row.GetSafe<decimal>("WertKV", 0m);
            ((Versorgungsziel)goals.Berufsunfaehigkeit).BedarfMtl = row.GetSafe<decimal>("ZieleinkommenBU", 0m);
            ((Versorgungsziel)goals.Berufsunfaehigkeit).RateMtl = row.GetSafe<decimal>("WertBU", 0m);
            ((Versorgungsziel)goals.Unfall).BedarfMtl = row.GetSafe<decimal>("ZieleinkommenUnfall", 0m);
            // The one-off need is set directly on the goal's own type, beside the monthly values
            // set through the cast.
            goals.Unfall.BedarfEinmalig = row.GetSafe<decimal>("ZieleinkommenUnfallEinmalig", 0m);
            ((Versorgungsziel)goals.Unfall).RateMtl = row.GetSafe<decimal>("WertUnfall", 0m);
            ((Versorgungsziel)goals.Hinterbliebene).BedarfMtl = row.GetSafe<decimal>("ZieleinkommenHinterbliebene", 0m);
            goals.Hinterbliebene.BedarfEinmalig = row.GetSafe<decimal>("ZieleinkommenHinterbliebeneEinmalig", 0m);
            ((Versorgungsziel)goals.Hinterbliebene).RateMtl = row.GetSafe<decimal>("WertHinterbliebene", 0m);
            ((Versorgungsziel)goals.Pflegefall).BedarfMtl = row.GetSafe<decimal>("ZieleinkommenPflege", 0m);
            ((Versorgungsziel)goals.Pflegefall).RateMtl = row.GetSafe<decimal>("WertPflege", 0m);
            // SonderberechnungPflege is read as a boolean with false as its default and stored in
            // Durchschnitt.
            goals.Pflegefall.Durchschnitt = row.GetSafe<bool>("SonderberechnungPflege", false);
            goals.Ruhestand.Jahr = row.GetSafe<int>("RentenJahr", 0);
            ((Versorgungsziel)goals.Ruhestand).RateMtl = row.GetSafe<decimal>("WertRuhestand", 0m);
            goals.Ruhestand.Einmalzahlung = row.GetSafe<decimal>("WertRuhestandEinmalig", 0m);
            goals.Ruhestand.Inflation = row.GetSafe<decimal>("Inflation", 0m);
            // Auszahlung gathers the capital figures: repayment amount and year, desired capital
            // and year, and target pension income from ZieleinkommenRente.
            goals.Auszahlung.Tilgung = row.GetSafe<decimal>("Kapital", 0m);
            goals.Auszahlung.TilgungJahr = row.GetSafe<int>("KapitalJahr", 0);
            goals.Auszahlung.Wunsch = row.GetSafe<decimal>("Kapitalwunsch", 0m);
            goals.Auszahlung.Rente = row.GetSafe<decimal>("ZieleinkommenRente", 0m);
            goals.Auszahlung.WunschJahr = row.GetSafe<int>("KapitalwunschJahr", 0);
            return goals;
        }

        /// <summary>
        /// Maps the person's goal-and-wish row, matched on ZW_PersonID; the ID comes from
        /// ZielWunschId.
        /// </summary>
        internal static WuenscheDto MapGoalWish(decimal PID, DataTable dtW)
        {
            WuenscheDto wishes = new WuenscheDto();
            // The filter column must match the one LoadGoalWishes queries, since this table does
            // not use Person.
            DataRow row = dtW.Select($"ZW_PersonID = {PID}").FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            wishes.ID = row.GetSafe<decimal>("ZielWunschId", 0m);
            wishes.Person = row.GetSafe<int>("ZW_PersonID", 0);
            wishes.PrioImmo = row.GetSafe<int>("ZW_Prio_Immobilienerwerb", 0);
            wishes.PrioAuszahlung = row.GetSafe<int>("ZW_Prio_Auszahlungsplan", 0);
            wishes.PrioNachfolge = row.GetSafe<int>("ZW_Prio_Nachfolgeplanung", 0);
            wishes.PrioAusbildung = row.GetSafe<int>("ZW_Prio_Ausbildung", 0);
            wishes.PrioSelbstaendigkeit = row.GetSafe<int>("ZW_Prio_Selbststaendigkeit", 0);
            string costText = row["ZW_KostenLeer"].ToStringSafe("").Trim();
            // Cost is kept as text, so the culture is chosen per value: the last comma or dot
            // separates the decimals, unless it is the only kind of separator and exactly three
            // digits follow it; then it groups thousands. Example: "1.500,50" and "1,500.50" parse
            // as 1500.50, "1500,5" as 1500.5, "1.500" and "1,500" as 1500. Text that fails to
            // parse throws a FormatException.
            int trenner = Math.Max(costText.LastIndexOf(','), costText.LastIndexOf('.'));
            // Trace for "1,500": the last separator is the comma at index 1, so komma is true.
            bool komma = trenner >= 0 && costText[trenner] == ',';
            // Continuing "1,500": the length 5 minus index 1 is 4 (three trailing digits) and
            // there is no dot, so tausender is true. For "1.500,50" the comma is followed by two
            // digits, so tausender is false.
            bool tausender = trenner >= 0 && costText.Length - trenner == 4 && !costText.Contains(komma ? '.' : ',');
            // The culture is German only when komma and tausender differ. In "1,500" both are
            // true, so the invariant culture reads the comma as grouping and gives 1500; in
            // "1.500,50" only komma is true, so German parsing gives 1500.50. NumberStyles.Number
            // also allows signs and surrounding white space.
            wishes.Kosten = string.IsNullOrWhiteSpace(costText)
                ? 0m
                : decimal.Parse(costText, NumberStyles.Number, komma != tausender ? CultureInfo.GetCultureInfo("de-DE") : CultureInfo.InvariantCulture);
            wishes.KostenJahr = row.GetSafe<int>("ZW_KostenWann", 0);
            wishes.SonstArt = row["ZW_Sonst"].ToStringSafe("");
            wishes.SonstKapital = row.GetSafe<decimal>("ZW_SonstBtr", 0m);
            wishes.SonstJahr = row.GetSafe<int>("ZW_SonstWann", 0);
            return wishes;
        }

        /// <summary>
        /// Maps the ethical and ecological attitude by question number; the ID property is not set
        /// here.
        /// </summary>
        internal static AMEthOekDto MapEthicalAttitude(decimal PID, DataTable dtAME)
        {
            AMEthOekDto attitude = new AMEthOekDto();
            DataRow row = dtAME.Select($"Person = {PID}").FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            attitude.Person = row.GetSafe<int>("Person", 0);
            attitude.Prio = row.GetSafe<int>("Frage1", 0);
            attitude.Ausschliesslich = row.GetSafe<bool>("Frage2", false);
            attitude.BranchenPro = row["Frage3"].ToStringSafe("");
            attitude.BranchenKontra = row["Frage4"].ToStringSafe("");
            return attitude;
        }

        /// <summary>
        /// Maps the real-estate attitude; questions one to five are integer answers and question
        /// six is a boolean.
        /// </summary>
        internal static AMImmoDto MapRealEstateAttitude(decimal PID, DataTable dtAMI)
        {
            AMImmoDto attitude = new AMImmoDto();
            DataRow row = dtAMI.Select($"Person = {PID}").FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            attitude.ID = row.GetSafe<decimal>("ID", 0m);
            attitude.Person = row.GetSafe<int>("Person", 0);
            attitude.Motive = row.GetSafe<int>("Frage1", 0);
            attitude.Ziele = row.GetSafe<int>("Frage2", 0);
            attitude.Typ = row.GetSafe<int>("Frage3", 0);
            attitude.Wertentwicklung = row.GetSafe<int>("Frage4", 0);
            attitude.Erwartungen = row.GetSafe<int>("Frage5", 0);
            attitude.Risiko = row.GetSafe<bool>("Frage6", false);
            return attitude;
        }

        /// <summary>
        /// Maps the asset attitude; each of the eight question columns feeds one integer property
        /// in order.
        /// </summary>
        internal static AMVermoegenDto MapAssetAttitude(decimal PID, DataTable dtAMV)
        {
            AMVermoegenDto attitude = new AMVermoegenDto();
            DataRow row = dtAMV.Select($"Person = {PID}").FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            attitude.ID = row.GetSafe<decimal>("ID", 0m);
            attitude.Person = row.GetSafe<int>("Person", 0);
            attitude.Einstellung = row.GetSafe<int>("Frage1", 0);
            attitude.SchwankungenGering = row.GetSafe<int>("Frage2", 0);
            attitude.SchwankungenGross = row.GetSafe<int>("Frage3", 0);
            attitude.Stabilitaet = row.GetSafe<int>("Frage4", 0);
            attitude.Ertraege = row.GetSafe<int>("Frage5", 0);
            attitude.Risiken = row.GetSafe<int>("Frage6", 0);
            attitude.Veraenderungen = row.GetSafe<int>("Frage7", 0);
            attitude.NeueSituationen = row.GetSafe<int>("Frage8", 0);
            return attitude;
        }

        /// <summary>
        /// Needs both tables: dtAMR for the attitude row and dtAMRS for the allocation rows from
        /// LoadRetirementAllocations.
        /// </summary>
        internal static AMRuhestandDto MapRetirementAttitude(decimal PID, DataTable dtAMR, DataTable dtAMRS)
        {
            AMRuhestandDto attitude = new AMRuhestandDto();
            DataRow row = dtAMR.Select($"Person = {PID}").FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            attitude.ID = row.GetSafe<decimal>("ID", 0m);
            attitude.Person = row.GetSafe<int>("Person", 0);
            // The integers are cast to the enums without checks, so a stored code with no matching
            // enum member is kept as its raw value.
            attitude.Prioritaet = (Prios)row.GetSafe<int>("Prioritaet", 0);
            attitude.Anlagementalitaet = (Anlagementalitaeten)row.GetSafe<int>("Anlageart", 0);
            attitude.Risikoklassen = row.GetSafe<int>("SPRI", 0);
            attitude.Bemerkung = row["Bemerkung"].ToStringSafe("");
            // Allocation rows are matched by the parent ID just read, so an ID that is zero or
            // missing matches only rows whose parent column is zero.
            foreach (DataRow allocationRow in dtAMRS.Select($"AnlagementalitaetRuhestand = {attitude.ID}"))
            {
                int share = allocationRow.GetSafe<int>("Aufteilung", 0);
                // Codes 1 to 7 each pick one region property; any other code is skipped. If two
                // rows share a code, the later row overwrites the earlier one, and regions with no
                // row keep their initial value.
                switch (allocationRow.GetSafe<int>("Anlageschwerpunkte", 0))
                {
                    case 1:
                        attitude.Weltweit = share;
                        break;
                    case 2:
                        attitude.Europa = share;
                        break;
                    case 3:
                        attitude.Asien = share;
                        break;
                    case 4:
                        attitude.Nordamerika = share;
                        break;
                    case 5:
                        attitude.Nachhaltig = share;
                        break;
                    case 6:
                        attitude.Deutschland = share;
                        break;
                    case 7:
                        attitude.EmergingMarkets = share;
                        break;
                }
            }
            // Returns the attitude even when no allocation row matched, so its region shares stay
            // at their initial values.
            return attitude;
        }
    }
}
