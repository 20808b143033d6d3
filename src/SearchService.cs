/*
 * Runs the free-text search over customers, contracts, Mitarbeiter, companies and products, and
 * keeps the current user's search tags and most-recently-used list. Search passes the query to
 * Qry.Generate, which tests it against each regex in MoeglicheSuchen and yields one Qry for every
 * match. Each Qry runs the method bound to its pattern: the method fills a SQL template from the
 * match's named groups, reads back decimal IDs, and loads full DTOs through a service held by the
 * outer SearchService. Category flags decide which DTO kinds may be searched at all. The tag and
 * LRU methods read and write the Suchtags and LRU tables for the MAID of usvc.Current.
 */
using BJ;
using BJ.DB;
using BJ.Sys;
using Alnolin.Agenta;
using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.DBSpecial.Domain;
using Alnolin.DMS.Shared;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using Microsoft.Extensions.Options;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Alnolin.Agenta.DB
{
    /// <summary>
    /// Holds the data services that both GetLru and the nested Qry load results through; Qry
    /// reaches these private fields through its Parent reference.
    /// </summary>
    public class SearchService : ApiService, ISearchService
    {
        #region Felder
        /// <summary>
        /// GetLru picks among these services by relation number, while Qry.LoadObjectsByIds picks
        /// one by DTO type.
        /// </summary>
        readonly IVertragsService vs;
        readonly IKundenService ks;
        readonly IMitarbeiterService ms;
        readonly IBueroService bs;
        readonly IGesellschaftenService gs;
        readonly IProdukteService ps;
        readonly ConcurrentDictionary<EntityTypes, List<decimal>> SuchErgIds;
        readonly ConcurrentDictionary<EntityTypes, IEnumerable<AgentaDto>> SuchErg;
        /// <summary>
        /// Returns each (Relation, RelationsID) pair once per MAID; OPTION (RECOMPILE) makes SQL
        /// Server build a fresh plan on every run, so the plan fits the MAID passed.
        /// </summary>
        const string sqlLruIds = "SELECT DISTINCT Relation, RelationsID FROM vLru WHERE Mitarbeiter = @M OPTION (RECOMPILE)";
        #endregion

        #region Init
        public SearchService(IDbConnection Connection
                            , IOptions<RepOptions> options
                            , IVertragsService vsvc
                            , IKundenService ksvc
                            , IMitarbeiterService msvc
                            , IProdukteService psvc
                            , IBueroService bsvc
                            , IGesellschaftenService gsvc
                            , IUserService usvc
                            ) : base(Connection, options, usvc)
        {
            vs = vsvc;
            ks = ksvc;
            ms = msvc;
            ps = psvc;
            gs = gsvc;
            bs = bsvc;
        }
        #endregion 



        public async Task<Suchergebnis> SearchAlt(string q, string categories, string subcategories)
        {
            return null;
        }

        /// <summary>
        /// Collects the results of every search whose pattern matches q into one Suchergebnis; a
        /// query that matches no pattern gives an empty result.
        /// </summary>
        public async Task<Suchergebnis> Search(string q, string categories, string subcategories)
        {
            var res = new Suchergebnis();

            // Generate is lazy, so the next pattern is tried only after the previous Qry has
            // finished. Results are appended in MoeglicheSuchen order, and a query matching
            // several patterns runs several searches; this loop does not merge duplicates itself.
            foreach (Qry x in Qry.Generate(q, categories, subcategories, this))
            {
                var results = await x.Execute();
                res.AddRange(results);
            }

            return res;
        }

        public async Task<Suchergebnis> GetTags()
        {
            var erg = new Suchergebnis();
            // Tags with a NULL Mitarbeiter are shared by everyone; the OR clause below adds the
            // current user's own tags. Without a user, args stays empty and only shared tags are
            // returned.
            var sql = "SELECT Tag, Query FROM Suchtags WHERE Mitarbeiter IS NULL";
            object[] args = [];
            if (usvc.Current is not null)
            {
                sql += " OR Mitarbeiter = @M";
                // The connection helpers take parameters as a flat name/value sequence, here
                // ["@M", MAID].
                args = ["@M", usvc.Current.MAID];
            }

            foreach (DataRow dr in (await Connection.FillAsync(sql, args)).Rows)
                erg.Tags.Add(dr["Tag"].ToString(), dr["Query"].ToString());
            return erg;
        }

        public async Task<string> TagToQuery(string q)
        {
            var erg = new Suchergebnis();
            // Without a current user no lookup happens and the caller gets an empty string.
            if (usvc.Current is null)
                return string.Empty;

            // Only the current user's own tags are searched, so shared tags with a NULL
            // Mitarbeiter are not resolved here. The stored tag carries a leading '#', so a call
            // with "x" looks up "#x".
            var sql = "SELECT Query from Suchtags WHERE Mitarbeiter = @M AND Tag = @Tag";
            var dt = await Connection.FillAsync(sql, "@M", usvc.Current.MAID, "@Tag", "#" + q);
            // With no matching row, the result is empty.
            erg.Suchtext = dt.Rows.Count == 0 ? string.Empty : dt.Rows[0].ItemArray[0]?.ToString();

            return erg.Suchtext;
        }

        public async Task<Suchergebnis> DeleteTag(string q)
        {
            var erg = new Suchergebnis();
            if (usvc.Current is null)
                return erg;

            try
            {
                // Only rows of the current MAID are deleted, so shared tags with a NULL
                // Mitarbeiter stay in place. q is compared as given, and a tag that does not exist
                // deletes nothing and raises no error.
                var sql = "DELETE FROM Suchtags WHERE Tag = @Tag AND Mitarbeiter = @MAID";
                await Connection.ExecuteNonQueryExAsync(sql, "@Tag", q, "@MAID", usvc.Current.MAID);
                erg.SystemNachricht = $"Tag '{q}' für MAID: {usvc.Current.MAID} gelöscht.";
            }
            catch (Exception)
            {
                // Any failure of the delete reaches the caller only as this fixed message.
                throw new Exception("Der Tag konnte nicht gelöscht werden.");
            }

            return erg;
        }

        public async Task<Suchergebnis> GetLru()
        {
            var erg = new Suchergebnis();
            if (usvc.Current is null)
                return erg;

            List<(decimal Rel, decimal ID)> lruIDs = [];
            // A failed read is written to the console and not rethrown. lruIDs then stays empty or
            // holds only the rows read before the error, and the method returns whatever those
            // rows can load.
            try
            {
                foreach (DataRow row in Connection.Fill(sqlLruIds, "@M", usvc.Current.MAID).Rows)
                    lruIDs.Add(new(row.fd("Relation"), row.fd("RelationsID")));

                await Console.Out.WriteLineAsync(lruIDs.Count.ToString());
            }
            catch (Exception ex) { await Console.Out.WriteLineAsync(ex.Info(2)); }

            // Groups IDs by relation number; for example, rows (1,10), (1,11), (0,5) give {1:
            // [10,11], 0: [5]}.
            Dictionary<decimal, decimal[]> idsJeRelation = lruIDs
                .GroupBy(t => t.Rel)
                .ToDictionary(g => g.Key, g => g.Select(t => t.ID).ToArray());


            // The array position is the relation number: 0 ks, 1 vs, 2 ms, 3 gs, 4 bs, 5 ps. Each
            // cast throws InvalidCastException if that service does not implement IDataService.
            IDataService[] svcs = [(IDataService)ks, (IDataService)vs, (IDataService)ms, (IDataService)gs, (IDataService)bs, (IDataService)ps];

            // The int index converts implicitly to decimal for the lookup, and relation numbers
            // outside 0 to 5 have no service and are skipped. With the example above, ks.GetX([5])
            // runs before vs.GetX([10,11]).
            for (int i = 0; i < svcs.Length; i++)
            {
                if (idsJeRelation.ContainsKey(i))
                {
                    erg.AddRange(await svcs[i].GetX(idsJeRelation[i]));
                }
            }

            // Sorting afterwards replaces the service order with the order Suchergebnis.Sort
            // defines.
            erg.Sort();
            return erg;
        }


        public async Task UpdateLru(decimal Id, int Relation)
        {
            // Without a current user nothing is recorded. Relation must follow the svcs numbering
            // in GetLru; otherwise the entry is loaded through a different service, or skipped if
            // it lies outside 0 to 5.
            if (usvc.Current is null)
                return;

            // The insert runs inside an explicit transaction, and Commit is the only step that
            // makes the row durable. Disposing the transaction rolls back a failed insert.
            using var trans = Connection.BeginTransaction();
            try
            {
                // Each call inserts a new row, even for an ID that is already listed; the DISTINCT
                // in sqlLruIds folds such repeats into one entry. Updatedatum takes local time
                // from DateTime.Now.
                const string sql = """
                INSERT INTO LRU (Relation, RelationsID, Mitarbeiter, Updatedatum)
                VALUES(@Rel, @Id, @MAID, @Updatedatum)
                """;

                await Connection.ExecuteNonQueryExAsync(
                    sql
                    , trans
                    , "@Rel", Relation, "@Id", Id, "@MAID", usvc.Current.MAID, "@Updatedatum", DateTime.Now);

                trans.Commit();
            }
            catch (Exception ex)
            {
                // The caller gets a plain Exception that carries the database error's message
                // text.
                throw new Exception("LRU nicht updated: " + ex.Message);
            }
        }

        private record Act(int R, Func<decimal[], Task> T);

        /// <summary>
        /// Flag values combine by sum, so the categories string "12" parses to Haushalte | Firmen.
        /// No search in Qry checks Bueros or Immobilie.
        /// </summary>
        [Flags]
        public enum Categories
        {
            None = 0,
            Vertraege = 1,
            Mitarbeiter = 2,
            Haushalte = 4,
            Firmen = 8,
            Bueros = 16,
            Gesellschaften = 32,
            Produkte = 64,
            Immobilie = 128
        }

        /// <summary>
        /// Parsed by Qry from the subcategories string in the same way as Categories.
        /// </summary>
        [Flags]
        public enum Subcats
        {
            None = 0,
            AusgelaufeneVertraege = 1,
        }

        /// <summary>
        /// One search attempt: a successful pattern match plus the method bound to that pattern. It
        /// reads parameter values from the match's named groups and reaches the database and the
        /// loading services through Parent.
        /// </summary>
        public class Qry
        {
            /// <summary>
            /// Ends in an open WHERE clause, so every fragment appended to it must begin with AND.
            /// It excludes customers whose Name is one of two marker strings built with CHAR(255),
            /// and DISTINCT collapses a customer found through several of its persons.
            /// </summary>
            const string KUNDENSQL = @"  SELECT DISTINCT kp.KundenID
  FROM KundenPersonen kp
  INNER JOIN Kunden k ON k.ID = kp.KundenID
  INNER JOIN Person p ON p.ID = kp.PersonID
  WHERE ISNULL(k.Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')";
            /// <summary>
            /// Matches the two name groups in either order, so the input "A B" finds a person with
            /// first name A and last name B, and also the reverse.
            /// </summary>
            const string NAMENSSQL = "AND ((p.[Name] $ @KundeName AND p.Vorname $ @KundeVorname) OR (p.[Name] $ @KundeVorname AND p.Vorname $ @KundeName))";
            /// <summary>
            /// Ends with AND, so the caller appends the next condition; MANameVornameStatus wraps
            /// MNAMENSSQL in parentheses so its OR stays under the marker filter.
            /// </summary>
            const string MITARBEITERSQL = "SELECT ID FROM Fib4Data_Mitarbeiter WHERE ISNULL(Nachname, '') <> 'Neuer' + CHAR(255) + 'Mitarbeiter' AND";
            const string MNAMENSSQL = "(Nachname $ @MAName AND Vorname $ @MAVorname) OR (Nachname $ @MAVorname AND Vorname $ @MAName)";
            /// <summary>
            /// Ends with WHERE, and VNAMENSSQL supplies the first condition.
            /// </summary>
            const string VERTRAGSSQL = "SELECT ID FROM Fib4Data_Vertrag WHERE";
            /// <summary>
            /// Requires the policy number and then either pairing of the two name groups.
            /// </summary>
            const string VNAMENSSQL = "Policenummer $ @VSNR AND ((VNNachname $ @VNName AND VNVorname $ @VNVorname) OR (VNNachname $ @VNVorname AND VNVorname $ @VNName))";

            /// <summary>
            /// True when the raw query contains neither % nor _, and Exec then turns each $ into =
            /// rather than LIKE.
            /// </summary>
            bool ExaktSuchen;
            Func<Qry, Task<IEnumerable<AgentaDto>>> DurchzufuehrendeSuche;

            public Categories SuchKategorien { get; init; }
            public Subcats SuchSubkategorien { get; init; }
            /// <summary>
            /// Holds the successful match, and g exposes its groups by name for Exec.
            /// </summary>
            Match AnfrageMatch;
            public string Suchanfrage { get; init; }

            SearchService Parent;
            GroupCollection g => AnfrageMatch.Groups;
            IDbConnection Connection => Parent.Connection;

            /// <summary>
            /// Pairs each regex from SearchPatterns with the Qry method that runs when it matches.
            /// List order is the order in which Search runs matching searches and appends their
            /// results. The group names a method passes to Exec must exist in its regex, or Exec
            /// returns nothing.
            /// </summary>
            public static List<(Regex, Func<Qry, Task<IEnumerable<AgentaDto>>>)> MoeglicheSuchen =
            [
                (SearchPatterns.KundenNachname(), async obj => await obj.KundenNachname()),
                (SearchPatterns.Kundennummer(), async obj => await obj.KundenNR()),
                (SearchPatterns.VertragsnummerANR(), async obj => await obj.VertragANR()),
                (SearchPatterns.Policenummer(), async obj => await obj.VertragPolicenummer()),
                (SearchPatterns.VSNRMitStatus(), async obj => await obj.VsNrStatus()),
                (SearchPatterns.Gesellschaftsnummer(), async obj => await obj.GSNR()),
                (SearchPatterns.Gesellschaftsname(), async obj => await obj.GSName()),
                (SearchPatterns.GesellschaftsKuerzel(), async obj => await obj.GSKuerzel()),
                (SearchPatterns.Produktnummer(), async obj => await obj.ProdNr()),
                (SearchPatterns.SparteMitKuerzel(), async obj => await obj.SparteKuerzel()),
                (SearchPatterns.SparteMitGesellschaftsnummer(), async obj => await obj.SparteGesNr()),
                (SearchPatterns.MitarbeiterName(), async obj => await obj.MAName()),
                (SearchPatterns.MitarbeiterVornameUndName(), async obj => await obj.MANameVorname()),
                (SearchPatterns.MitarbeiterNameUndStatus(), async obj => await obj.MANameStatus()),
                (SearchPatterns.MitarbeiterVornameNameUndStatus(), async obj => await obj.MANameVornameStatus()),
                (SearchPatterns.MitarbeiterNummer(), async obj => await obj.MANummer()),
                (SearchPatterns.VSNRUndVertragsnehmerName(), async obj => await obj.VsNrVNName()),
                (SearchPatterns.VSNRVornameUndNachnameDesVertragsnehmers(), async obj => await obj.VsNrVNVornameVNName()),
                (SearchPatterns.VSNRVornameNachnameUndGesellschaftsKuerzel(), async obj => await obj.VsNrVNVornameVNNameGSKuerzel()),
                (SearchPatterns.VSNRVornameNachnameUndGesellschaftsnummer(), async obj => await obj.VsNrVNVornameVNNameGSNummer()),
                (SearchPatterns.KFZKennzeichen(), async obj => await obj.Kfz()),
                (SearchPatterns.SpartengruppeMandantUndZeitraum(), async obj => await obj.SpartengruppeMandantBeginnVonBis()),
                (SearchPatterns.MandantennummerUndVSNR(), async obj => await obj.VsNrMandant()),
                (SearchPatterns.Kundenkennzeichen(), async obj => await obj.KundenKennzeichen()),
                (SearchPatterns.KundenKFZKennzeichen(), async obj => await obj.KundenKfz()),
                (SearchPatterns.KundenVornameUndNachname(), async obj => await obj.KundenVornameName()),
                (SearchPatterns.KundenVornameNachnameUndGeburtsdatum(), async obj => await obj.KundenVornameNameGeb()),
                (SearchPatterns.KundenVornameNachnameUndPLZ(), async obj => await obj.KundenVornameNamePlz()),
                (SearchPatterns.KundenVornameNachnamePLZUndGeburtsdatum(), async obj => await obj.KundenVornameNamePlzGeb()),
                (SearchPatterns.KundenNameUndGeburtsdatum(), async obj => await obj.KundenNameGeb()),
                (SearchPatterns.KundenNameUndPLZ(), async obj => await obj.KundenNamePlz()),
                (SearchPatterns.KundenNameGeburtsdatumUndPLZ(), async obj => await obj.KundenNameGebPlz()),
                (SearchPatterns.Agenturnummer(), async obj => await obj.VertraegeAgenturNr()),
                (SearchPatterns.PersonVornameUndNachname(), async obj => await obj.VertraegePerson()),
            ];


            public Qry(string Suchanfrage, string categories, string subcategories, Func<Qry, Task<IEnumerable<AgentaDto>>> QueryToRun, Match AnfrageMatch, SearchService Parent)
            {
                this.Suchanfrage = Suchanfrage;
                this.Parent = Parent;

                // Die Such-Methode, die zum Suchtyp passt.
                DurchzufuehrendeSuche = QueryToRun;
                this.AnfrageMatch = AnfrageMatch;

                // Both strings must hold an integer. Empty or whitespace gives None, which makes
                // TypPasst reject every DTO kind, so all searches return empty; a non-numeric
                // string makes Convert.ToInt32 throw FormatException.
                SuchKategorien = !string.IsNullOrWhiteSpace(categories) ? (Categories)Convert.ToInt32(categories) : 0;
                SuchSubkategorien = !string.IsNullOrWhiteSpace(subcategories) ? (Subcats)Convert.ToInt32(subcategories) : 0;

                // Checked over the whole query, so a % anywhere switches every $ condition of this
                // search to LIKE.
                ExaktSuchen = !Suchanfrage.Contains('%') && !Suchanfrage.Contains('_');
            }

            /// <summary>
            /// Yields one Qry for each pattern that matches q, each with its own Match; a null q
            /// makes Regex.Match throw ArgumentNullException.
            /// </summary>
            internal static IEnumerable<Qry> Generate(string q, string categories, string subcategories, SearchService Parent)
            {
                foreach (var (Regex, QueryToRun) in MoeglicheSuchen)
                {
                    var match = Regex.Match(q);
                    if (match.Success)
                    {
                        yield return new Qry(q, categories, subcategories, QueryToRun, match, Parent);
                    }
                }
            }

            /// <summary>
            /// Runs the search chosen in the constructor; the lambda forwards to the bound private
            /// method and returns its DTO list as AgentaDto.
            /// </summary>
            public async Task<IEnumerable<AgentaDto>> Execute()
            {
                return await DurchzufuehrendeSuche.Invoke(this);
            }

            /* *** Gesellschaften: *** */

            async Task<List<GesellschaftsDto>> GSNR() => await Exec<GesellschaftsDto>(@"SELECT ID FROM Fib4Data_Gesellschaften WHERE Nummer $ @NR AND ISNULL(Name, '') <> 'Neue' + CHAR(255) + 'Gesellschaft'", "NR");
            /// <summary>
            /// Same shape as GSNR: one group value against one column, excluding the company marker
            /// name.
            /// </summary>
            async Task<List<GesellschaftsDto>> GSKuerzel() => await Exec<GesellschaftsDto>(@"SELECT ID FROM Fib4Data_Gesellschaften WHERE Kurzbezeichnung $ @Kuerzel AND ISNULL(Name, '') <> 'Neue' + CHAR(255) + 'Gesellschaft'", "Kuerzel");
            async Task<List<GesellschaftsDto>> GSName() => await Exec<GesellschaftsDto>(@"SELECT ID FROM Fib4Data_Gesellschaften WHERE Name $ @GSName AND ISNULL(Name, '') <> 'Neue' + CHAR(255) + 'Gesellschaft'", "GSName");

            /* *** Kunden: *** */

            async Task<List<KundenDto>> KundenNachname() => await Exec<KundenDto>(@"  SELECT DISTINCT kp.KundenID
  FROM KundenPersonen kp
  INNER JOIN Kunden k ON k.ID = kp.KundenID
  INNER JOIN Person p ON p.ID = kp.PersonID
  WHERE ISNULL(k.Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')  AND p.[Name] $ @KundeName", "KundeName");
            /// <summary>
            /// Searches the Kennzeichen column of Fib4Data_Kunde directly, unlike KundenKfz, which
            /// goes through vehicle contracts.
            /// </summary>
            async Task<List<KundenDto>> KundenKennzeichen() => await Exec<KundenDto>(@"SELECT ID FROM Fib4Data_Kunde k WHERE Kennzeichen $ @KundeKennzeichen AND ISNULL(k.Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')", "KundeKennzeichen");
            /// <summary>
            /// Finds customers from a plate: the vehicle row, then its contract through
            /// KFZ_Policeref, then that contract's VN_KID.
            /// </summary>
            async Task<List<KundenDto>> KundenKfz() => await Exec<KundenDto>(@"SELECT v.VN_KID FROM Fib4Data_Vertrag AS v JOIN VersKFZ kfz on v.ID = kfz.KFZ_Policeref JOIN Kunden AS k ON k.ID = v.VN_KID WHERE kfz.KFZ_Kennz $ @KundeKFZ AND ISNULL(k.Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')", "KundeKFZ");
            async Task<List<KundenDto>> KundenNR() => await Exec<KundenDto>(@"SELECT ID FROM Fib4Data_Kunde k WHERE Nummer $ @KNR AND ISNULL(k.Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')", "KNR");
            /// <summary>
            /// The order of parameter names does not matter, because Exec looks each one up in the
            /// match groups and the SQL binds by name.
            /// </summary>
            async Task<List<KundenDto>> KundenVornameName() => await Exec<KundenDto>(KUNDENSQL + " " + NAMENSSQL, "KundeVorname", "KundeName");
            async Task<List<KundenDto>> KundenVornameNameGeb() => await Exec<KundenDto>(KUNDENSQL + " " + NAMENSSQL + " AND p.Geburtsdatum = @Geburtsdatum", "KundeVorname", "KundeName", "Geburtsdatum");
            async Task<List<KundenDto>> KundenVornameNamePlz() => await Exec<KundenDto>(KUNDENSQL + " " + NAMENSSQL + " AND k.Postleitzahl $ @Plz", "KundeVorname", "KundeName", "Plz");
            async Task<List<KundenDto>> KundenVornameNamePlzGeb() => await Exec<KundenDto>(KUNDENSQL + " " + NAMENSSQL + " AND k.Postleitzahl $ @Plz AND p.Geburtsdatum = @Geburtsdatum", "KundeVorname", "KundeName", "Plz", "Geburtsdatum");

            /// <summary>
            /// The single name group is compared with both Vorname and Name, so the entered word
            /// may be either. The postcode group is named Postleitzahl here, not Plz as in the
            /// first-and-last-name variants.
            /// </summary>
            async Task<List<KundenDto>> KundenNamePlz() => await Exec<KundenDto>(KUNDENSQL + " AND (p.Vorname $ @KundeName OR p.[Name] $ @KundeName) AND k.Postleitzahl $ @Postleitzahl", "KundeName", "Postleitzahl");
            async Task<List<KundenDto>> KundenNameGeb() => await Exec<KundenDto>(KUNDENSQL + "  AND (p.Vorname $ @KundeName OR p.[Name] $ @KundeName) AND p.Geburtsdatum = @Geburtsdatum", "KundeName", "Geburtsdatum");
            async Task<List<KundenDto>> KundenNameGebPlz() => await Exec<KundenDto>(KUNDENSQL + " AND (p.Vorname $ @KundeName OR p.[Name] $ @KundeName) AND k.Postleitzahl $ @Postleitzahl AND p.Geburtsdatum = @Geburtsdatum", "KundeName", "Postleitzahl", "Geburtsdatum");


            /* *** Mitarbeiter: *** */

            async Task<List<MitarbeiterDto>> MAName() => await Exec<MitarbeiterDto>(@"SELECT ID FROM Fib4Data_Mitarbeiter WHERE ISNULL(Nachname, '') <> 'Neuer' + CHAR(255) + 'Mitarbeiter' AND Nachname $ @MAName", "MAName");
            /// <summary>
            /// The placeholder filter applies to both name pairings.
            /// </summary>
            async Task<List<MitarbeiterDto>> MANameVorname() => await Exec<MitarbeiterDto>(@"SELECT ID FROM Fib4Data_Mitarbeiter WHERE ISNULL(Nachname, '') <> 'Neuer' + CHAR(255) + 'Mitarbeiter' AND ((Nachname $ @MAName AND Vorname $ @MAVorname) OR (Nachname $ @MAVorname AND Vorname $ @MAName))", "MAVorname", "MAName");
            /// <summary>
            /// Status is compared with = even when ExaktSuchen is false, because Exec replaces only
            /// the $ placeholders.
            /// </summary>
            async Task<List<MitarbeiterDto>> MANameStatus() => await Exec<MitarbeiterDto>(@"SELECT ID FROM Fib4Data_Mitarbeiter WHERE ISNULL(Nachname, '') <> 'Neuer' + CHAR(255) + 'Mitarbeiter' AND Nachname $ @MAName AND Status = @MAStatus", "MAName", "MAStatus");
            /// <summary>
            /// Builds the same name condition as MANameVorname from the constants and adds a Status
            /// condition.
            /// </summary>
            async Task<List<MitarbeiterDto>> MANameVornameStatus() => await Exec<MitarbeiterDto>(MITARBEITERSQL + " (" + MNAMENSSQL + ") AND Status = @MAStatus", "MAVorname", "MAName", "MAStatus");
            async Task<List<MitarbeiterDto>> MANummer() => await Exec<MitarbeiterDto>(@"SELECT ID FROM Fib4Data_Mitarbeiter WHERE ISNULL(Nachname, '') <> 'Neuer' + CHAR(255) + 'Mitarbeiter' AND Nummer $ @MANummer", "MANummer");


            /* *** Produkte: *** */
            async Task<List<Fib4ProduktDto>> ProdNr() => await Exec<Fib4ProduktDto>("SELECT ID FROM Produkte WHERE Nummer $ @ProdNr AND ISNULL(Langbezeichnung, '') <> 'Neues' + CHAR(255) + 'Produkt'", "ProdNr");
            /// <summary>
            /// Joins products to their company so that the company short name narrows the Sparte
            /// match.
            /// </summary>
            async Task<List<Fib4ProduktDto>> SparteKuerzel() => await Exec<Fib4ProduktDto>("SELECT p.ID FROM Produkte AS p JOIN Gesellschaften AS g ON g.ID = p.Gesellschaften WHERE p.Sparte $ @Sparte AND g.Kurzbezeichnung $ @Kuerzel AND ISNULL(p.Langbezeichnung, '') <> 'Neues' + CHAR(255) + 'Produkt'", "Sparte", "Kuerzel");
            async Task<List<Fib4ProduktDto>> SparteGesNr() => await Exec<Fib4ProduktDto>("SELECT p.ID FROM Produkte AS p JOIN Gesellschaften AS g ON g.ID = p.Gesellschaften WHERE p.Sparte $ @Sparte AND g.Nummer $ @GesNr AND ISNULL(p.Langbezeichnung, '') <> 'Neues' + CHAR(255) + 'Produkt'", "Sparte", "GesNr");

            /* *** Verträge: *** */

            async Task<List<Vertrag.VertragsDto>> VertraegePerson() =>
                await Exec<Vertrag.VertragsDto>(@"
        SELECT ID 
        FROM Fib4Data_Vertrag 
        WHERE ((VNNachname $ @VNName AND VNVorname $ @VNVorname) OR (VNNachname $ @VNVorname AND VNVorname $ @VNName))
        UNION
        SELECT VertraegeVP.VID 
        FROM VertraegeVP 
        JOIN Person AS vp ON vp.ID = VertraegeVP.VPID
        WHERE (vp.[Name] $ @VNName AND vp.Vorname $ @VNVorname) OR (vp.[Name] $ @VNVorname AND vp.Vorname $ @VNName)
        UNION
        SELECT VID
        FROM VertraegeBeguenstigtP
        JOIN Person AS bp ON bp.ID = VertraegeBeguenstigtP.BeguenstigtID
        WHERE (bp.[Name] $ @VNName AND bp.Vorname $ @VNVorname) OR (bp.[Name] $ @VNVorname AND bp.Vorname $ @VNName)"
                , "VNVorname", "VNName");
            async Task<List<Vertrag.VertragsDto>> VertragPolicenummer() => await Exec<Vertrag.VertragsDto>("SELECT ID FROM Fib4Data_Vertrag WHERE Policenummer $ @VSNR", "VSNR");
            async Task<List<Vertrag.VertragsDto>> VertragANR() => await Exec<Vertrag.VertragsDto>("SELECT ID FROM Fib4Data_Vertrag WHERE Antragsnummer $ @ANR", "ANR");
            /// <summary>
            /// The one number group is tried against both Antragsnummer and Policenummer.
            /// </summary>
            async Task<List<Vertrag.VertragsDto>> VsNrStatus() => await Exec<Vertrag.VertragsDto>("SELECT ID FROM Fib4Data_Vertrag WHERE (Antragsnummer $ @VSNR OR Policenummer $ @VSNR) AND Vertragsstatus = @Status", "VSNR", "Status");
            async Task<List<Vertrag.VertragsDto>> VsNrVNName() => await Exec<Vertrag.VertragsDto>("SELECT ID FROM Fib4Data_Vertrag WHERE Policenummer $ @VSNR AND VNNachname $ @VNName", "VSNR", "VNName");
            /// <summary>
            /// Exec supplies VSNR, VNName and VNVorname, and the SQL tries both pairings of the two
            /// name groups.
            /// </summary>
            async Task<List<Vertrag.VertragsDto>> VsNrVNVornameVNName() => await Exec<Vertrag.VertragsDto>(VERTRAGSSQL + " " + VNAMENSSQL, "VSNR", "VNName", "VNVorname");
            async Task<List<Vertrag.VertragsDto>> VsNrVNVornameVNNameGSKuerzel() => await Exec<Vertrag.VertragsDto>(VERTRAGSSQL + " " + VNAMENSSQL + " AND GesKurz $ @Kuerzel", "VSNR", "VNName", "VNVorname", "Kuerzel");
            async Task<List<Vertrag.VertragsDto>> VsNrVNVornameVNNameGSNummer() => await Exec<Vertrag.VertragsDto>(VERTRAGSSQL + " " + VNAMENSSQL + " AND GesNr $ @GesNr", "VSNR", "VNName", "VNVorname" , "GesNr");
            async Task<List<Vertrag.VertragsDto>> Kfz() => await Exec<Vertrag.VertragsDto>("SELECT v.ID FROM Fib4Data_Vertrag AS v JOIN VersKFZ kfz on v.ID = kfz.KFZ_Policeref WHERE kfz.KFZ_Kennz $ @KFZ", "KFZ");
            /// <summary>
            /// The date bounds are inclusive on both ends and use &gt;= and &lt;= instead of $, so
            /// they stay exact even in LIKE mode.
            /// </summary>
            async Task<List<Vertrag.VertragsDto>> SpartengruppeMandantBeginnVonBis() => await Exec<Vertrag.VertragsDto>("SELECT ID FROM Fib4Data_Vertrag WHERE Spartengruppe $ @Spartengruppe AND MandantNr = @MNR AND Beginndatum >= @Von AND Beginndatum <= @Bis", "Spartengruppe", "MNr", "Von", "Bis");
            async Task<List<Vertrag.VertragsDto>> VsNrMandant() => await Exec<Vertrag.VertragsDto>("SELECT ID FROM Fib4Data_Vertrag WHERE Policenummer $ @VSNR AND MandantNr = @MandantNr", "VSNR", "MandantNr");
            async Task<List<Vertrag.VertragsDto>> VertraegeAgenturNr() => await Exec<Vertrag.VertragsDto>("SELECT ID FROM Fib4Data_Vertrag WHERE Agenturnummer $ @Agenturnr", "Agenturnr");


            async Task<List<U>> Exec<U>(string Sql, params string[] parameters) where U : AgentaDto
            {
                if (!parameters.All(g.ContainsKey) || !TypPasst<U>())
                    return [];

                var p = parameters.SelectMany(x => new string[] { "@" + x, g[x].Value });
                List<decimal> ids = Connection.ExecuteList<decimal>(Sql.Replace("$", ExaktSuchen ? "=" : "LIKE"), p.ToArray());

                // The IDs are copied into an array for the service lookup.
                return await LoadObjectsByIds<U>([.. ids]);
            }


            /// <summary>
            /// Lädt Objekte vom Typ U anhand der übergebenen IDs.
            /// </summary>
            async Task<List<U>> LoadObjectsByIds<U>(decimal[] ids) where U : AgentaDto
            {
                // With no IDs, no service is called.
                if (ids.Length == 0)
                    return [];

                // The type checks run in this order and the first assignable one wins; each branch
                // casts the service's results to U.
                if (typeof(KundenDto).IsAssignableFrom(typeof(U)))
                    return [.. (await Parent.ks.Get(ids)).Cast<U>()];

                if (typeof(Vertrag.VertragsDto).IsAssignableFrom(typeof(U)))
                    return [.. (await Parent.vs.Get(ids)).Cast<U>()];

                if (typeof(Fib4ProduktDto).IsAssignableFrom(typeof(U)))
                    return [.. (await Parent.ps.Get(ids)).Cast<U>()];

                if (typeof(MitarbeiterDto).IsAssignableFrom(typeof(U)))
                    return [.. (await Parent.ms.Get(ids)).Cast<U>()];

                if (typeof(GesellschaftsDto).IsAssignableFrom(typeof(U)))
                    return [.. (await Parent.gs.Get(ids)).Cast<U>()];

                // Reached only for a DTO type that none of the five branches covers; Exec calls
                // TypPasst first, which throws in the same case.
                throw new InvalidOperationException("Unsupported type: " + typeof(U).Name);
            }


            /// <summary>
            /// Maps the DTO kind to its category flag, and customers pass if either Haushalte or
            /// Firmen is set.
            /// </summary>
            bool TypPasst<U>() where U : AgentaDto
            {
                if (typeof(KundenDto).IsAssignableFrom(typeof(U)))
                    return SuchKategorien.HasFlag(Categories.Haushalte) || SuchKategorien.HasFlag(Categories.Firmen);

                if (typeof(Vertrag.VertragsDto).IsAssignableFrom(typeof(U)))
                    return SuchKategorien.HasFlag(Categories.Vertraege);

                if (typeof(Fib4ProduktDto).IsAssignableFrom(typeof(U)))
                    return SuchKategorien.HasFlag(Categories.Produkte);

                if (typeof(MitarbeiterDto).IsAssignableFrom(typeof(U)))
                    return SuchKategorien.HasFlag(Categories.Mitarbeiter);

                if (typeof(GesellschaftsDto).IsAssignableFrom(typeof(U)))
                    return SuchKategorien.HasFlag(Categories.Gesellschaften);

                throw new InvalidOperationException("Unsupported type: " + typeof(U).Name);
            }
        }
    }
}
