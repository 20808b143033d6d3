/*
 * Builds detailed customer DTOs for a set of customer IDs, keeping only the customers the current
 * employee may read. Data is loaded in three stages on the shared connection. First come the
 * customer rows, their persons, bank accounts and contacts. Next come household or company rows,
 * chosen by each customer's type. Last comes the sub-data for every person ID found.
 * DetailsCreator.Get turns each customer row into a DTO, and a second pass attaches one
 * Fib4PersonenDto per person row, built from the batch tables by person ID.
 */
using BJ;
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Shared;
using Alnolin.DBSpecial.Helper;
using Alnolin.Fib4.Shared;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using static Alnolin.Agenta.DB.KundenService.DetailsCreator;
using static Alnolin.Agenta.Kunde.VermoegensZiel;
namespace Alnolin.Agenta.DB
{
    public partial class KundenService : DataService<KundenDto>, IKundenService
    {
        /// <summary>
        /// Ids is replaced by its readable subset, so every later query uses only the filtered IDs.
        /// The result order follows the rows of the customer query, not the order of the passed
        /// IDs.
        /// </summary>
        public async Task<List<KundenDto>> GetDatasDetail(params decimal[] Ids)
        {
            List<KundenDto> dtos = new();
            var berechtigungen = GetBerechtigungen(usvc.Current.MAID, "Kunden", Ids);

            // Kunden, für die der aktuelle Mitarbeiter Leserechte hat
            Ids = berechtigungen.Where(p => p.Value.HasFlag(Berechtigungen.LesenRecht)).Select(p => p.Key).ToArray();

            // With no readable customer, an empty list is returned before any customer data is
            // loaded.
            if (Ids.Length < 1) return dtos;
            var idsString = Ids.Concatenate(",");

            // Batch 1: Haupt-Kunde + verschiedene Kunden-Relationen
            var dtKunde = Task.FromResult(await FillKundenTableByIds(idsString));
            // These four loads depend only on the customer IDs. They share the connection, which
            // runs one command at a time, so each is awaited before the next starts. Bank and
            // contact rows are matched to persons later.
            var dtStammdaten = Task.FromResult(await FillPersonTableByKunden(idsString));
            var dtBank = Task.FromResult(await LoadBankAccounts(idsString));
            var dtKommunikation = Task.FromResult(await LoadCommunications(idsString));
            // All four tasks are already complete at this point, so the .Result reads below do not
            // block.
            await Task.WhenAll(dtKunde, dtStammdaten, dtBank, dtKommunikation);

            // If none of the readable IDs has a customer row, an empty list is returned and no
            // persons are loaded.
            if (dtKunde.Result.Rows.Count < 1) return new List<KundenDto>();

            // Batch 2: Haushalte + Firmendetails (benötigen den Kundentyp)
            var idsHaushalt = dtKunde.Result.AsEnumerable().Where(r => (KundenTyp)(byte)r["Typ"] == KundenTyp.Haushalt).Select(r => r.GetSafe<decimal>("ID")).Concatenate(",");
            // Typ is unboxed as a byte and cast to KundenTyp. Customers of any other type land in
            // neither list and get no extra row.
            var idsFirma = dtKunde.Result.AsEnumerable().Where(r => (KundenTyp)(byte)r["Typ"] == KundenTyp.Firma).Select(r => r.GetSafe<decimal>("ID")).Concatenate(",");

            // An empty ID list skips the query, since an empty IN () is not valid SQL. The empty
            // DataTable keeps the lookup below uniform.
            var dtTableHaushalte = idsHaushalt.Length == 0 ? new DataTable() : await Connection.FillAsync($"SELECT * FROM Fib4Data_Kunde_Haushalt WHERE KID IN ({idsHaushalt})");
            // The LEFT JOIN keeps a company without a Firmendetails row, whose aliased detail
            // columns are then DBNull.
            var dtFirma = idsFirma.Length == 0 ? new DataTable() : await Connection.FillAsync($"SELECT v.*,fd.ERDurchdringungsquote AS ErwarteteDurchdringung,fd.ERDurchdringungsquoteZeit AS DurchdringungDatum,fd.ERNeuabschlussZeit AS NeuabschlussDatum,fd.Beratungsbeginn AS Beratungsdatum FROM Fib4Data_Kunde_Firma v LEFT JOIN Firmendetails fd ON fd.Kunden=v.KID WHERE v.KID IN ({idsFirma})");

            // Household and company rows are merged into one lookup keyed by KID. A key with no
            // rows yields an empty sequence.
            var haushalteUndFirma = dtTableHaushalte.AsEnumerable().Concat(dtFirma.AsEnumerable()).ToLookup(r => Convert.ToDecimal(r["KID"]));

            foreach (DataRow rKunde in dtKunde.Result.Rows)
            {
                decimal id = rKunde.GetSafe<decimal>("ID");
                // FirstOrDefault passes null when the customer has no household or company row,
                // for example for any other type.
                var kd = DetailsCreator.Get(id, rKunde, haushalteUndFirma[id].FirstOrDefault(), Connection);

                dtos.Add(kd);

                // ToStringSafe turns DBNull into an empty string, because DBNull.ToString returns
                // an empty string.
                kd.Nummer = rKunde["Nummer"].ToStringSafe();
                kd.Adresse = Adresse.LoadFromDataRow(rKunde);
                kd.Bemerkung = rKunde["Bemerkung"].ToStringSafe();
                kd.Kundenbetreuer = rKunde["Kundenbetreuer"].ToStringSafe();
                // GetSafe returns the default (false, 0) for DBNull or a whitespace string, and
                // otherwise converts with Convert.ChangeType.
                kd.Alleinauftrag = rKunde.GetSafe<bool>("Alleinauftrag");
                kd.Herkunft = rKunde["Herkunft"].ToStringSafe();
                kd.Kennzeichen = rKunde["Kennzeichen"].ToStringSafe();
                kd.SGIgnorieren = rKunde.GetSafe<bool>("SGIgnorieren");
                kd.Status = rKunde["Status"].ToStringSafe();
                kd.KBID = rKunde.GetSafe<decimal>("KBID");
            }

            // Person IDs come from the person table of the first stage and are deduplicated. With
            // none, the DTOs are returned without persons.
            var personenIDs = dtStammdaten.Result.AsList<decimal>("ID", false).Distinct().ToList();
            if (personenIDs.Count > 0)
            {
                var ids = personenIDs.Concatenate(",");

                // Batch 3: Alle Sub-Daten + Risiken + Zusammenarbeit, one after the other on the
                // shared connection
                var dtEinnahmen = Task.FromResult(await LoadIncomes(ids));
                var dtAusgaben = Task.FromResult(await LoadExpenses(ids));
                var dtSteuern = Task.FromResult(await LoadTaxes(ids));
                var dtVersorgungsziele = Task.FromResult(await LoadProvisionGoals(ids));
                var dtWuensche = Task.FromResult(await LoadGoalWishes(ids));
                var dtEthOeko = Task.FromResult(await LoadInvestmentAttitudesEo(ids));
                var dtImmo = Task.FromResult(await LoadRealEstateAttitudes(ids));
                var dtAMVermoegen = Task.FromResult(await LoadInvestmentAttitudes(ids));
                var dtRuhestand = Task.FromResult(await LoadRetirementAttitudes(ids));
                var dtRuhestandAufteilung = Task.FromResult(await LoadRetirementAllocations(ids));
                var dtVermoegensziele = Task.FromResult(await LoadGoalAssets(ids));
                // Only three columns are read here; ReadZusammenarbeit receives the whole table
                // together with each person ID.
                var dtZusammenarbeit = Task.FromResult(await Connection.FillAsync($"SELECT Person,Dokumenttyp,Kennzeichen FROM Zusammenarbeit WHERE Person IN ({ids})"));
                // Risks are loaded by the Risiken values of the person rows, not by person ID, and
                // are matched back through that column below.
                var risiken = Task.FromResult(await LoadRisks(dtStammdaten.Result.AsList<decimal>("Risiken", false)));

                await Task.WhenAll(dtEinnahmen, dtAusgaben, dtSteuern, dtVersorgungsziele, dtWuensche, dtEthOeko, dtImmo, dtAMVermoegen, dtRuhestand, dtRuhestandAufteilung, dtVermoegensziele, dtZusammenarbeit, risiken);

                foreach (var kunde in dtos)
                {
                    var id = kunde.Id;

                    // The filter text "Kunden = 42" returns the person rows of customer 42. The
                    // decimal ID is formatted straight into the expression.
                    var rowsStammdaten = dtStammdaten.Result.Select($"Kunden = {id}");

                    foreach (var rStammdaten in rowsStammdaten)
                    {
                        var personenID = rStammdaten.GetSafe<decimal>("ID");

                        // For a company customer, the row matching the company's own Person is
                        // skipped, so that person is not added to its Personen.
                        if ((kunde is FirmenDto fk) && personenID == fk.Person) continue;

                        // The birth date falls back to 1 January 1990 when empty. Geschlecht is
                        // the first character of the column, or "M" when empty. Art is unboxed as
                        // short, so the column must hold exactly that type. Sterbedatum stays null
                        // for DBNull.
                        Fib4PersonenDto p = new()
                        {
                            Id = personenID,
                            Name = rStammdaten["Name"].ToStringSafe(),
                            Vorname = rStammdaten["Vorname"].ToStringSafe(),
                            Geburtsdatum = rStammdaten.GetSafe("Geburtsdatum", new DateTime(1990, 1, 1)),
                            Art = (Personenarten)(short)rStammdaten["Art"],
                            Titel = rStammdaten["Titel"].ToStringSafe(),
                            Geschlecht = (Geschlecht)rStammdaten.GetSafe("Geschlecht", "M")![0],
                            Anredepronomen = rStammdaten.GetSafe<int>("Anredepronomen"),
                            Familienstand = (Familienstaende)rStammdaten.GetSafe<int>("Familienstand"),
                            Gueterstand = (Gueterstaende)rStammdaten.GetSafe<int>("Gueterstand"),
                            Sterbedatum = rStammdaten["Sterbedatum"] is not DBNull ? rStammdaten.GetSafe<DateTime>("Sterbedatum") : null,
                            Sozialversicherungsnummer = rStammdaten["Sozialversicherungsnummer"].ToStringSafe(),
                            Geburtsname = rStammdaten["Geburtsname"].ToStringSafe(),
                            Geburtsort = rStammdaten["Geburtsort"].ToStringSafe(),
                        };

                        // The risk whose Id equals the row's Risiken value is used. With no match,
                        // a new default object is assigned instead of null.
                        p.Risiken = risiken.Result.Where(a => a.Id == rStammdaten.GetSafe<decimal>("Risiken")).FirstOrDefault() ?? new();

                        // BIC uses "as string", so DBNull gives null here rather than the empty
                        // string the other fields get.
                        p.Konten = dtBank.Result.Select($"Person = {personenID}").Select(rBank => new BankDto
                        {
                            ID = rBank.GetSafe<decimal>("ID"),
                            Bank = rBank["Bank"].ToStringSafe(),
                            IBAN = rBank["IBAN"].ToStringSafe(),
                            BIC = rBank["BIC"] as string,
                            Inhaber = rBank["Inhaber"].ToStringSafe(),
                            Verwendungszweck = rBank["Verwendungszweck"].ToStringSafe(),
                            Kommentar = rBank["Kommentar"].ToStringSafe(),
                            Freistellungsauftrag = rBank.GetSafe<decimal>("Freistellungsauftrag"),
                            Hauptbankverbindung = rBank.GetSafe<bool>("Hauptbankverbindung"),
                        }).ToList();

                        // Haupteintrag is read from the DringendeRueckfragen column. Any non-zero
                        // Newsletter value counts as subscribed.
                        p.Kommunikation = dtKommunikation.Result.Select($"PersonID = {personenID}").Select(rKom => new Kommunikation
                        {
                            ID = rKom.GetSafe<decimal>("ID"),
                            Art = rKom["Art"].ToStringSafe(),
                            Nummer = rKom["Nummer"].ToStringSafe(),
                            Bemerkung = rKom["Bemerkung"].ToStringSafe(),
                            Haupteintrag = rKom.GetSafe<bool>("DringendeRueckfragen"),
                            HasNewsletter = rKom.GetSafe<int>("Newsletter") != 0,
                            HasVertraulich = rKom.GetSafe<bool>("Kundenkorrespondenz"),
                        }).ToList();

                        p.Zusammenarbeit = ReadZusammenarbeit(dtZusammenarbeit.Result, personenID);

                        // Each Map helper receives the person ID together with the whole batch
                        // table. The retirement helper also takes the allocation table.
                        p.Einnahmen = MapIncome(personenID, dtEinnahmen.Result);
                        p.Ausgaben = MapExpenses(personenID, dtAusgaben.Result);
                        p.Steuern = MapTaxes(personenID, dtSteuern.Result);
                        p.Versorgungsziele = MapProvisionGoals(personenID, dtVersorgungsziele.Result);
                        p.Wuensche = MapGoalWish(personenID, dtWuensche.Result);
                        p.EthOeko = MapEthicalAttitude(personenID, dtEthOeko.Result);
                        p.AMImmo = MapRealEstateAttitude(personenID, dtImmo.Result);
                        p.AMVermoegen = MapAssetAttitude(personenID, dtAMVermoegen.Result);
                        p.AMRuhestand = MapRetirementAttitude(personenID, dtRuhestand.Result, dtRuhestandAufteilung.Result);
                        // The pairs from BuildVermoegensZielMap are written into the person's
                        // existing Vermoegensziele one key at a time through its indexer.
                        foreach (var vermoegensziel in BuildVermoegensZielMap(personenID, dtVermoegensziele.Result))
                        {
                            p.Vermoegensziele[vermoegensziel.Key] = vermoegensziel.Value;
                        }

                        kunde.Personen.Add(p);
                    }
                }
            }

            // Customers without person rows are still returned, with no person added.
            return dtos;
        }
    }
}
