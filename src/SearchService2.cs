/*
 * Turns a free-text search string into domain objects by matching it against a list of regex
 * search definitions, each paired with an SQL template that returns IDs. Search first drops
 * definitions outside the requested categories. It then keeps the strictest matches per category
 * and runs each through the nested Suche class, which uses the search cache or SQL and then loads
 * DTOs via LoadObjectsByIds. Looser matches run only where a category is still empty, and related
 * persons are attached at the end. The definition list is built from database catalogs and kept
 * for six hours in static fields shared by all instances. The class also reads and deletes search
 * tags, and records and replays the user's recently used objects.
 */
using BJ.DB;
using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.DBSpecial.Helper;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Alnolin.Agenta.DB;

public class SearchService2 : ApiService, ISearchService {
  /// <summary>
  /// Bit flags: the cats argument of Search is the decimal integer of an OR of these values, e.g.
  /// "5" selects Vertraege (1) and Haushalte (4); each SuchDef carries the categories it can fill.
  /// </summary>
  [Flags] public enum Categories { None = 0, Vertraege = 1, Mitarbeiter = 2, Haushalte = 4, Firmen = 8, Bueros = 16, Gesellschaften = 32, Produkte = 64, Immobilie = 128 }
  /// <summary>
  /// Passed as "1", AusgelaufeneVertraege lets contract searches include contracts whose end date
  /// lies in the past; otherwise Suche restricts them to active ones.
  /// </summary>
  [Flags] public enum Subcats { None = 0, AusgelaufeneVertraege = 1 }

  /// <summary>
  /// Union of every flag (255), used as the default when no filter is given and as the mask
  /// ParseFilter checks, so a new Categories flag must be added here to become selectable.
  /// </summary>
  private const Categories AllCategories = Categories.Vertraege | Categories.Mitarbeiter | Categories.Haushalte | Categories.Firmen | Categories.Bueros | Categories.Gesellschaften | Categories.Produkte | Categories.Immobilie;

  /// <summary>
  /// These services resolve IDs into DTOs in LoadObjectsByIds and serve GetLru; the contract,
  /// employee and product services also supply the catalogs read in GetCases.
  /// </summary>
  private readonly IVertragsService vs;
  private readonly IKundenService ks;
  private readonly IMitarbeiterService ms;
  private readonly IBueroService bs;
  private readonly IGesellschaftenService gs;
  private readonly IProdukteService ps;
  private readonly IImmobilienService immos;
  /// <summary>
  /// Cap on IDs per search definition: BegrenzeAuf100Ids puts it into SQL as TOP, TryCache passes
  /// it to the cache, and Laden flags the result as limited when a definition reaches it.
  /// </summary>
  private const int MaxIdsProSuchDef = 100;
  /// <summary>
  /// Minimum count of non-wildcard, non-whitespace characters a fallback match needs once it
  /// contains a wildcard; see IstFallback.
  /// </summary>
  private const int MinFallbackZeichen = 3;
  private readonly ISearchCacheService searchCache;

  public SearchService2(IDbConnection Connection, IOptions<RepOptions> options, IVertragsService vsvc, IKundenService ksvc, IMitarbeiterService msvc, IProdukteService psvc, IBueroService bsvc, IGesellschaftenService gsvc, IUserService usvc, ISearchCacheService searchCache, IImmobilienService immos) : base(Connection, options, usvc) {
    vs = vsvc;
    ks = ksvc;
    ms = msvc;
    ps = psvc;
    gs = gsvc;
    bs = bsvc;
    this.searchCache = searchCache;
    this.immos = immos;
  }

  /// <summary>
  /// Runs in two rounds sharing geladen and res: first every strictest valid match, then looser
  /// matches by descending strictness, each only if no result exists yet in its categories.
  /// Example: "12345" without filter matches Kundennummer (Strukturiert) and KundenNachname
  /// (Fallback) in the customer categories, so only Kundennummer runs first and KundenNachname runs
  /// later only if no household or company was found.
  /// </summary>
  public async Task<Suchergebnis> Search(string q, string? cats, string? subcats) {
    // Trimming first means surrounding spaces never decide which pattern matches, and the trimmed
    // text is what Suchtext reports.
    q = q.Trim();
    // A malformed filter throws FormatException here, before any database work.
    Categories categories = ParseCategories(cats);
    Subcats subcategories = ParseSubcats(subcats);

    var res = new Suchergebnis() { Suchtext = q };
    // Shared by every Suche of this call, so a DTO type and ID found by several definitions is
    // loaded only once.
    HashSet<(Type DtoType, decimal Id)> geladen = new();
    // Served from the static six-hour cache; the first call after expiry rebuilds it from the
    // catalogs.
    var cases = await GetCases();
    var matches = new List<(SuchDef Case, Match Match)>();
    foreach (var suchCase in cases) {
      // Definitions whose categories do not overlap the requested ones are skipped before their
      // regex runs.
      if ((suchCase.Categories & categories) == 0) {
        continue;
      }

      var match = suchCase.Pattern.Match(q);
      if (match.Success) {
        // "AGENTUR <x>" is an explicit request, so the agency definition is raised to Spezifisch
        // and outranks every Strukturiert contract match; a bare number keeps its normal rank. The
        // with expression makes a copy and leaves the cached definition unchanged.
        var angewendeterFall = suchCase.Name == "Agenturnummer" && q.StartsWith("AGENTUR ", StringComparison.OrdinalIgnoreCase)
          ? suchCase with { Strenge = SuchStrenge.Spezifisch }
          : suchCase;
        matches.Add((angewendeterFall, match));
      }
    }
    var erste = NurStrengsteTreffer(matches);
    foreach (var (def, match) in erste) {
      var suche = new Suche(this, def, q, match, categories, subcategories, geladen, res);
      var results = await suche.Execute();
      res.AddRange(results);
    }
    // Valid matches not run in the first round, strictest first; fallback matches that fail
    // IstFallback never run in either round.
    foreach (var treffer in matches.Where(m => (m.Case.Strenge > 0 || IstFallback(m)) && !erste.Any(e => e.Case == m.Case)).OrderByDescending(m => m.Case.Strenge)) {
      // Skips a definition once res holds any object in a category it shares with the request.
      // Because res grows inside this loop, a stricter definition that found something also
      // suppresses looser ones after it. Kategorie throws for DTO types it does not list.
      if (res.All.Any(dto => (Kategorie(dto) & treffer.Case.Categories & categories) != 0)) {
        continue;
      }

      var suche = new Suche(this, treffer.Case, q, treffer.Match, categories, subcategories, geladen, res);
      var results = await suche.Execute();
      res.AddRange(results);
    }
    // Sorting happens before persons are attached; AddPersonen only fills the person lists and
    // does not reorder objects.
    res.Sort();
    await AddPersonen(res);
    return res;
  }

  /// <summary>
  /// Maps a loaded DTO back to its search category; every type LoadObjectsByIds can return must
  /// appear here, or the second round of Search throws.
  /// </summary>
  private static Categories Kategorie(AgentaDto dto) => dto switch {
    VertragsDto => Categories.Vertraege,
    MitarbeiterDto => Categories.Mitarbeiter,
    HaushaltsDto => Categories.Haushalte,
    FirmenDto => Categories.Firmen,
    BueroDto => Categories.Bueros,
    GesellschaftsDto => Categories.Gesellschaften,
    Fib4ProduktDto => Categories.Produkte,
    ImmobilienDto => Categories.Immobilie,
    _ => throw new InvalidOperationException("Unbekannte Suchkategorie: " + dto.GetType().Name)
  };

  /// <summary>
  /// Attaches persons in two steps. First it loads all household members of each customer
  /// referenced by a contract or property and records them per customer in PersonenIdsJeKunde. Then
  /// it loads, with a permission check, any further persons the contracts or property owners name.
  /// A person is added only if no entry with the same ID exists, so someone reachable both ways
  /// appears once.
  /// </summary>
  private async Task AddPersonen(Suchergebnis res) {
    HashSet<decimal> personenIds = new();
    // Zero or negative customer IDs count as absent; Distinct avoids asking twice for a customer
    // shared by several contracts.
    decimal[] kundenIds = res.Vertraege.Select(v => v.VertraegeKID).Concat(res.Immobilien.Select(i => i.KundenID)).Where(kid => kid > 0).Distinct().ToArray();
    // When no customer ID remains, the household lookup is skipped entirely and no query runs.
    foreach (var (kundenId, haushaltspersonen) in kundenIds.Length == 0 ? [] : await VertragsService.GetHaushaltspersonenJeKunde(Connection, kundenIds, true)) {
      res.PersonenIdsJeKunde[kundenId] = haushaltspersonen.Select(p => p.ID).ToList();
      foreach (var person in haushaltspersonen.Where(p => !res.Personen.Any(vorhanden => vorhanden.ID == p.ID))) {
        res.Personen.Add(person);
      }
      foreach (var id in haushaltspersonen.Select(p => p.ID)) {
        personenIds.Add(id);
      }
    }

    // Except removes persons already loaded as household members, so GetPersonen fetches only the
    // remainder; the cast to decimal? lets null IDs be dropped together with non-positive ones.
    decimal[] personIds = res.Vertraege.SelectMany(v => v.GetRelevantPersonIds())
      .Concat(res.Immobilien.SelectMany(i => i.Eigentuemer.Keys))
      .Cast<decimal?>()
      .Where(id => id.HasValue && id.Value > 0)
      .Select(id => id!.Value)
      .Distinct()
      .Except(personenIds)
      .ToArray();
    foreach (var person in await GetPersonen(personIds)) {
      if (!res.Personen.Any(vorhanden => vorhanden.ID == person.ID)) {
        res.Personen.Add(person);
      }
    }
  }

  /// <summary>
  /// Loads persons by ID together with their customer and returns only those whose customer grants
  /// the current user read rights. A person linked to two readable customers yields two rows and is
  /// returned twice; AddPersonen drops the duplicate by ID. Persons without a KundenPersonen link
  /// are not returned because of the inner joins.
  /// </summary>
  private async Task<List<PersonenLookupDto>> GetPersonen(decimal[] ids) {
    // An empty array would produce IN (), which is invalid SQL, so it returns early.
    if (ids.Length == 0) {
      return [];
    }

    // Formatting with the invariant culture writes a decimal such as 12.5 with a dot, never a
    // comma that would split the IN list.
    string idList = string.Join(",", ids.Distinct().Select(id => id.ToString(CultureInfo.InvariantCulture)));
    // Missing birth dates come back as the current date and any gender code other than W or G as
    // M, so the DateTime and char conversions below never see NULL.
    string sql = @$"SELECT p.ID, ISNULL(p.Vorname, '') AS Vorname, p.Name, k.Nummer AS KundenNr, k.ID AS KID,
  ISNULL(p.Geburtsdatum, GETDATE()) AS Geburtsdatum,
  CASE p.Geschlecht WHEN 'W' THEN 'W' WHEN 'G' THEN 'G' ELSE 'M' END AS Geschlecht
FROM Person AS p
  INNER JOIN KundenPersonen AS kp ON kp.PersonID = p.ID
  INNER JOIN Kunden AS k ON k.ID = kp.KundenID
WHERE p.ID IN ({idList})";
    var tbl = await Connection.FillAsync(sql);
    decimal[] kundenIds = [.. tbl.Rows.Cast<DataRow>().Select(r => r.fd("KID")).Distinct()];
    // Permissions are fetched once for all distinct customers of the rows instead of per row.
    Dictionary<decimal, Berechtigungen> berechtigungen = GetBerechtigungen(usvc.Current?.MAID, "Kunden", kundenIds);
    List<PersonenLookupDto> res = [];
    foreach (DataRow r in tbl.Rows) {
      decimal kundenId = r.fd("KID");
      // A customer missing from the permission map is treated like one without read rights, and
      // its persons are skipped.
      if (berechtigungen.TryGetValue(kundenId, out Berechtigungen kundenBerechtigung) && kundenBerechtigung.HasFlag(Berechtigungen.Lesen)) {
        res.Add(new PersonenLookupDto {
          Geburtsdatum = (DateTime)r["Geburtsdatum"],
          Geschlecht = (Geschlecht)r.Get<char>("Geschlecht"),
          ID = r.fd("ID"),
          KundenId = kundenId,
          KundenNummer = r.fs("KundenNr"),
          Name = r.fs("Name"),
          Vorname = r.fs("Vorname")
        });
      }
    }
    return res;
  }

  /// <summary>
  /// Keeps the valid matches that no valid match of higher strictness with at least one shared
  /// category outranks. Example: Kundennummer (Strukturiert, Haushalte|Firmen) removes
  /// KundenNachname (Fallback, same categories), but leaves Gesellschaftsnummer because
  /// Gesellschaften does not overlap; matches of equal strictness all stay.
  /// </summary>
  private static List<(SuchDef Case, Match Match)> NurStrengsteTreffer(List<(SuchDef Case, Match Match)> matches) {
    var gueltige = matches.Where(m => m.Case.Strenge > 0 || IstFallback(m)).ToList();
    return gueltige.Where(m => !gueltige.Any(s => s.Case.Strenge > m.Case.Strenge && (s.Case.Categories & m.Case.Categories) != 0)).ToList();
  }

  /// <summary>
  /// A fallback match counts only with at least three real characters, or with at least two
  /// characters and no wildcard. Examples: "ab" passes, "ab%" fails with two real characters plus a
  /// wildcard, "abc*" passes with three real characters.
  /// </summary>
  private static bool IstFallback((SuchDef Case, Match Match) m) => m.Case.Strenge == SuchStrenge.Fallback
    && (EchteZeichen(m.Match.Value) >= MinFallbackZeichen || m.Match.Value.Trim().Length >= 2 && m.Match.Value.IndexOfAny(['%', '*', '_', '?']) < 0);

  /// <summary>
  /// Counts characters that are neither whitespace nor one of the wildcards % * _ ?, so "a b%"
  /// counts 2.
  /// </summary>
  private static int EchteZeichen(string value) => value.Count(c => !char.IsWhiteSpace(c) && c is not '%' and not '*' and not '_' and not '?');

  /// <summary>
  /// Static and shared by every instance: one semaphore serialises rebuilding the definition list,
  /// which then serves all requests until CasesValidUntil passes.
  /// </summary>
  private static readonly SemaphoreSlim CaseLock = new(1, 1);
  private static List<SuchDef>? CachedCases;
  private static DateTime CasesValidUntil = DateTime.MinValue;
  private static readonly TimeSpan CaseCacheDuration = TimeSpan.FromHours(6);

  /// <summary>
  /// Returns the global tags (no Mitarbeiter) plus, for a signed-in user, that user's own tags;
  /// anonymous callers see only the global ones.
  /// </summary>
  public async Task<Suchergebnis> GetTags() {
    Suchergebnis erg = new();
    string sql = "SELECT Tag, Query FROM Suchtags WHERE Mitarbeiter IS NULL";
    if (usvc.Current is not null) {
      sql += " OR Mitarbeiter = @MAID";
    }

    // @MAID is passed only when the SQL text contains it, keeping query and parameter list in
    // step.
    var dt = usvc.Current is not null
      ? await Connection.FillAsync(sql, "@MAID", usvc.Current.MAID)
      : await Connection.FillAsync(sql);
    foreach (DataRow row in dt.Rows) {
      erg.Tags.Add(row["Tag"].ToString()!, row["Query"].ToString()!);
    }
    return erg;
  }

  /// <summary>
  /// Deletes only a tag owned by the current user: global tags have a NULL Mitarbeiter and never
  /// satisfy the MAID condition, and anonymous callers get an empty result without a query.
  /// </summary>
  public async Task<Suchergebnis> DeleteTag(string q) {
    Suchergebnis erg = new();
    if (usvc.Current is null) {
      return erg;
    }

    string sql = "DELETE FROM Suchtags WHERE Tag = @Tag AND Mitarbeiter = @MAID";
    await Connection.ExecuteNonQueryExAsync(sql, "@Tag", q, "@MAID", usvc.Current.MAID);
    erg.SystemNachricht = $"Tag '{q}' für MAID: {usvc.Current.MAID} gelöscht.";
    return erg;
  }

  /// <summary>
  /// Ranks the user's LRU rows by recency twice, overall and within each Relation, and keeps rows
  /// that are among the two newest of their relation or the twenty newest overall. UpdateLru
  /// inserts a row per visit, so three visits to one contract take relation ranks 1 to 3 and global
  /// ranks 1 to 3, yet DISTINCT yields a single Relation/ID pair.
  /// </summary>
  private const string sqlLruIds = @"WITH LruGefiltert AS (
  SELECT Relation, RelationsID, Updatedatum,
    ROW_NUMBER() OVER (ORDER BY Updatedatum DESC) AS global_rn,
    ROW_NUMBER() OVER (PARTITION BY Relation ORDER BY Updatedatum DESC) AS relation_rn
  FROM LRU
  WHERE Mitarbeiter = @M
)
SELECT DISTINCT Relation, RelationsID
FROM LruGefiltert
WHERE relation_rn <= 2 OR global_rn <= 20
OPTION (RECOMPILE)";

  /// <summary>
  /// Loads the current user's recently used objects, grouped by Relation and resolved through the
  /// service at that index, then sorted and given persons like a search result.
  /// </summary>
  public async Task<Suchergebnis> GetLru() {
    Suchergebnis erg = new();
    if (usvc.Current is null) {
      return erg;
    }

    var mitarbeiter = usvc.Current.MAID;
    List<(decimal Relation, decimal Id)> ids = [.. (await Connection.FillAsync(sqlLruIds, "@M", mitarbeiter)).Rows.Cast<DataRow>().Select(r => (Relation: r.fd("Relation"), Id: r.fd("RelationsID")))];
    Dictionary<decimal, decimal[]> groups = ids.GroupBy(t => t.Relation).ToDictionary(g => g.Key, g => g.Select(t => t.Id).ToArray());
    // The array order defines the Relation codes written by UpdateLru: 0 IKundenService, 1
    // IVertragsService, 2 IMitarbeiterService, 3 IGesellschaftenService, 4 IBueroService, 5
    // IProdukteService. Codes outside 0 to 5 are ignored, and reordering this array changes what
    // stored LRU rows resolve to.
    IDataService[] svcs = { (IDataService)ks, (IDataService)vs, (IDataService)ms, (IDataService)gs, (IDataService)bs, (IDataService)ps };
    for (int idx = 0; idx < svcs.Length; idx++) {
      // idx converts to the decimal key, so a stored Relation of 1 finds group 1.
      if (groups.ContainsKey(idx)) {
        erg.AddRange(await svcs[idx].GetX(groups[idx]));
      }
    }

    erg.Sort();
    await AddPersonen(erg);
    return erg;
  }

  /// <summary>
  /// Appends one row per call instead of updating an existing one; the GetLru query handles the
  /// repeats. Anonymous callers record nothing.
  /// </summary>
  public async Task UpdateLru(decimal Id, int Relation) {
    if (usvc.Current is null) {
      return;
    }

    // If the insert fails, it is rolled back and the original exception is rethrown to the caller.
    var trans = Connection.BeginTransaction();
    try {
      string sql = "INSERT INTO LRU (Relation, RelationsID, Mitarbeiter, Updatedatum) VALUES(@Rel, @Id, @MAID, @Updatedatum)";
      await Connection.ExecuteNonQueryExAsync(sql, trans, "@Rel", Relation, "@Id", Id, "@MAID", usvc.Current.MAID, "@Updatedatum", DateTime.Now);
      trans.Commit();
    } catch {
      trans.Rollback();
      throw;
    }
  }

  /// <summary>
  /// No filter means every category. Otherwise the string must be a non-negative integer using only
  /// defined bits: "3" gives Vertraege|Mitarbeiter, while "256" or "-1" throws FormatException.
  /// </summary>
  private static Categories ParseCategories(string? cats) => string.IsNullOrWhiteSpace(cats)
    ? AllCategories
    : (Categories)ParseFilter(cats, (int)AllCategories);

  /// <summary>
  /// No filter means no subcategory, so only active contracts; "1" is the only non-zero value
  /// accepted.
  /// </summary>
  private static Subcats ParseSubcats(string? subcats) => string.IsNullOrWhiteSpace(subcats)
    ? Subcats.None
    : (Subcats)ParseFilter(subcats, (int)Subcats.AusgelaufeneVertraege);

  private static int ParseFilter(string value, int allowed) {
    // (res & ~allowed) detects any bit outside the mask: with allowed 255, the value 300 has bit
    // 256 set and is rejected.
    if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int res) || res < 0 || (res & ~allowed) != 0) {
      throw new FormatException("Ungültiger Suchfilter.");
    }
    return res;
  }

  /// <summary>
  /// Each pattern is compiled once per cache rebuild, since CreateCases is only called from
  /// GetCases.
  /// </summary>
  private static Regex Rx(string pattern) => new(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

  /// <summary>
  /// Double-checked cache: a valid list returns without touching the lock. Otherwise one caller
  /// rebuilds under CaseLock while others wait, and the check repeats after acquiring the lock so a
  /// list built meanwhile is reused. The catalogs restrict the status, Sparte and Spartengruppe
  /// groups to values present in the database.
  /// </summary>
  private async Task<List<SuchDef>> GetCases() {
    if (CachedCases is not null && CasesValidUntil > DateTime.Now) {
      return CachedCases;
    }

    await CaseLock.WaitAsync();
    try {
      if (CachedCases is not null && CasesValidUntil > DateTime.Now) {
        return CachedCases;
      }

      // Catalog values are deduplicated case-insensitively, matching the case-insensitive
      // patterns; blank Sparten and Spartengruppen are dropped.
      List<string> vertragsstatus = (await vs.GetVertragsstatus()).Select(s => s.Art.ToString()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
      List<string> mitarbeiterstatus = (await ms.GetStatus()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
      List<string> sparten = (await ps.GetSparten()).Select(s => s.Nummer).Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
      List<string> spartengruppen = (await ps.GetSpartengruppen()).Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
      CachedCases = CreateCases(ToRegexAlternatives(vertragsstatus), ToRegexAlternatives(mitarbeiterstatus), ToRegexAlternatives(sparten), ToRegexAlternatives(spartengruppen));
      // The expiry is set only after a successful build. If a catalog call throws, the lock is
      // still released and the old state stays, so the next call tries again.
      CasesValidUntil = DateTime.Now.Add(CaseCacheDuration);
      return CachedCases;
    } finally {
      CaseLock.Release();
    }
  }

  // Begrenzt die Eingabe auf bekannte fachliche Werte und erlaubt spätere Kataloge automatisch.
  private static string ToRegexAlternatives(IEnumerable<string> values) => string.Join("|", values.OrderByDescending(s => s.Length).Select(Regex.Escape));

  /// <summary>
  /// Fills a list of exactly Count definitions. SetCount creates Count null slots and the span
  /// writes each slot by index, so a new definition needs a higher Count and the next index; a
  /// skipped index leaves a null that Search dereferences. List order decides which of several
  /// equal-rank matches loads a shared ID first.
  /// </summary>
  private List<SuchDef> CreateCases(string Vertragsstatus, string Mitarbeiterstatus, string Sparte, string Spartengruppe) {
    const int Count = 42;
    List<SuchDef> res = new(Count);
    CollectionsMarshal.SetCount(res, Count);
    Span<SuchDef> buffer = CollectionsMarshal.AsSpan(res);

    // In every template, $ stands for the comparison operator that Suche replaces by = or LIKE,
    // and each @Name must be a regex group. The optional IMM prefix lets "IMM 42" and "42" find
    // the same property.
    buffer[0] = new SuchDef("ImmobilienId", Rx(@"\A(?:IMM\s*)?(?<Nummer>[\d%*?_]{1,10})\z"), Categories.Immobilie, ["Nummer"], typeof(ImmobilienDto), "SELECT ImmoAnlageId FROM ImmoAnlagen WHERE ImmoAnlageId $ @Nummer", SuchStrenge.Strukturiert);
    // Matches any text, so it only acts as a property fallback; it uses a contains-match on the
    // description and the concatenated address, independent of $.
    buffer[1] = new SuchDef("ImmobilienBezeichnungOderAdresse", Rx(@"\A(?<Suchtext>.+)\z"), Categories.Immobilie, ["Suchtext"], typeof(ImmobilienDto), "SELECT ImmoAnlageId FROM ImmoAnlagen WHERE IA_Bezeichnung LIKE '%' + @Suchtext + '%' OR CONCAT(IA_LageStrasse,' ',IA_LageHausnummer,' ',IA_LagePLZ,' ',IA_LageOrt) LIKE '%' + @Suchtext + '%'", SuchStrenge.Fallback);
    // Name also accepts digits, so a pure number such as "12345" matches here too, and the
    // Strukturiert Kundennummer match then outranks it.
    buffer[2] = new SuchDef("KundenNachname", Rx($@"\A(?<Name>{Name})\z"), Categories.Haushalte | Categories.Firmen, ["Name"], typeof(KundenDto), KundenSql + " p.[Name] $ @Name", SuchStrenge.Fallback);
    // KundenPlatzhalterFilter excludes customers whose name equals one of the marker values it
    // lists.
    buffer[3] = new SuchDef("Kundennummer", Rx($@"\A(?<Nummer>{Nummer})\z"), Categories.Haushalte | Categories.Firmen, ["Nummer"], typeof(KundenDto), "SELECT ID FROM Fib4Data_Kunde WHERE Nummer $ @Nummer AND " + KundenPlatzhalterFilter, SuchStrenge.Strukturiert);
    buffer[4] = new SuchDef("VertragsnummerANR", Rx($@"\A(?<ANR>{Nummer})\z"), Categories.Vertraege, ["ANR"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE Antragsnummer $ @ANR", SuchStrenge.Strukturiert);
    buffer[5] = new SuchDef("Policenummer", Rx($@"\A(?<VSNR>{Policenummer})\z"), Categories.Vertraege, ["VSNR"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE Policenummer $ @VSNR", SuchStrenge.Strukturiert);
    // A VSNR, one whitespace and a catalog contract status; as Spezifisch it removes every
    // Strukturiert contract match of the same text from the first round.
    buffer[6] = new SuchDef("VSNRMitStatus", Rx($@"\A(?<VSNR>{VSNR})\s(?<Status>{Vertragsstatus})\z"), Categories.Vertraege, ["VSNR", "Status"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE (Antragsnummer $ @VSNR OR Policenummer $ @VSNR) AND Vertragsstatus = @Status", SuchStrenge.Spezifisch);
    buffer[7] = new SuchDef("Gesellschaftsnummer", Rx($@"\A(?<Nummer>{Nummer})\z"), Categories.Gesellschaften, ["Nummer"], typeof(GesellschaftsDto), "SELECT ID FROM Fib4Data_Gesellschaften WHERE Nummer $ @Nummer AND " + GesellschaftPlatzhalterFilter, SuchStrenge.Strukturiert);
    buffer[8] = new SuchDef("Gesellschaftsname", Rx($@"\A(?<Name>{Name})\z"), Categories.Gesellschaften, ["Name"], typeof(GesellschaftsDto), "SELECT ID FROM Fib4Data_Gesellschaften WHERE Name LIKE '%' + @Name + '%' AND " + GesellschaftPlatzhalterFilter, SuchStrenge.Fallback);
    buffer[9] = new SuchDef("GesellschaftsKuerzel", Rx($@"\A(?<Kuerzel>{Name})\z"), Categories.Gesellschaften, ["Kuerzel"], typeof(GesellschaftsDto), "SELECT ID FROM Fib4Data_Gesellschaften WHERE Kurzbezeichnung $ @Kuerzel AND " + GesellschaftPlatzhalterFilter, SuchStrenge.Fallback);
    buffer[10] = new SuchDef("BueroNummer", Rx($@"\A(?<Nummer>{Nummer})\z"), Categories.Bueros, ["Nummer"], typeof(BueroDto), "SELECT ID FROM Fib4Data_Bueros WHERE Nummer $ @Nummer AND ISNULL(Name, '') <> 'Neues' + CHAR(255) + 'Buero'", SuchStrenge.Strukturiert);
    buffer[11] = new SuchDef("BueroName", Rx($@"\A(?<Name>{Name})\z"), Categories.Bueros, ["Name"], typeof(BueroDto), "SELECT ID FROM Fib4Data_Bueros WHERE Name LIKE '%' + @Name + '%' AND ISNULL(Name, '') <> 'Neues' + CHAR(255) + 'Buero'", SuchStrenge.Fallback);
    buffer[12] = new SuchDef("Produktnummer", Rx($@"\A(?<Nummer>{Nummer})\z"), Categories.Produkte, ["Nummer"], typeof(Fib4ProduktDto), "SELECT ID FROM Produkte WHERE Nummer $ @Nummer AND " + ProduktPlatzhalterFilter, SuchStrenge.Strukturiert);
    buffer[13] = new SuchDef("Produktname", Rx($@"\A(?<Name>{Name})\z"), Categories.Produkte, ["Name"], typeof(Fib4ProduktDto), "SELECT ID FROM Produkte WHERE Langbezeichnung LIKE '%' + @Name + '%' AND " + ProduktPlatzhalterFilter, SuchStrenge.Fallback);
    // WordName excludes whitespace, so the abbreviation must be one word; for one-word input this
    // Strukturiert definition outranks the Produktname fallback.
    buffer[14] = new SuchDef("ProduktKuerzel", Rx($@"\A(?<Kuerzel>{WordName})\z"), Categories.Produkte, ["Kuerzel"], typeof(Fib4ProduktDto), "SELECT ID FROM Produkte WHERE Kurzbezeichnung $ @Kuerzel AND " + ProduktPlatzhalterFilter, SuchStrenge.Strukturiert);
    // Sparte alternatives are ordered longest first. With Sparten "1" and "10", the input "10 AB"
    // binds Sparte to 10 and Kuerzel to AB; since \s* allows no gap, trying "1" first would have
    // left "0 AB" as Kuerzel.
    buffer[15] = new SuchDef("SparteMitKuerzel", Rx($@"\A(?<Sparte>{Sparte})\s*(?<Kuerzel>{Name})\z"), Categories.Produkte, ["Sparte", "Kuerzel"], typeof(Fib4ProduktDto), "SELECT p.ID FROM Produkte AS p JOIN Gesellschaften AS g ON g.ID = p.Gesellschaften WHERE p.Sparte $ @Sparte AND g.Kurzbezeichnung $ @Kuerzel AND " + ProduktPlatzhalterFilterMitAlias, SuchStrenge.Strukturiert);
    buffer[16] = new SuchDef("SparteMitGesellschaftsnummer", Rx($@"\A(?<Sparte>{Sparte})\s*(?<GesNr>{Nummer})\z"), Categories.Produkte, ["Sparte", "GesNr"], typeof(Fib4ProduktDto), "SELECT p.ID FROM Produkte AS p JOIN Gesellschaften AS g ON g.ID = p.Gesellschaften WHERE p.Sparte $ @Sparte AND g.Nummer $ @GesNr AND " + ProduktPlatzhalterFilterMitAlias, SuchStrenge.Strukturiert);
    buffer[17] = new SuchDef("MitarbeiterName", Rx($@"\A(?<Name>{Name})\z"), Categories.Mitarbeiter, ["Name"], typeof(MitarbeiterDto), "SELECT ID FROM Fib4Data_Mitarbeiter WHERE " + MitarbeiterPlatzhalterFilter + " AND Nachname $ @Name", SuchStrenge.Fallback);
    // Both word orders are tried against first and last name; when a part itself contains a space,
    // Suche rewrites the conditions to compare the concatenated name with Vollname.
    buffer[18] = new SuchDef("MitarbeiterVornameUndName", Rx($@"\A(?<Vollname>(?<Vorname>{Name})\s+(?<Name>{Name}))\z"), Categories.Mitarbeiter, ["Vorname", "Name"], typeof(MitarbeiterDto), "SELECT ID FROM Fib4Data_Mitarbeiter WHERE " + MitarbeiterPlatzhalterFilter + " AND ((Nachname $ @Name AND Vorname $ @Vorname) OR (Nachname $ @Vorname AND Vorname $ @Name))", SuchStrenge.Strukturiert);
    buffer[19] = new SuchDef("MitarbeiterNameUndStatus", Rx($@"\A(?<Name>{Name})\s+(?<Status>{Mitarbeiterstatus})\z"), Categories.Mitarbeiter, ["Name", "Status"], typeof(MitarbeiterDto), "SELECT ID FROM Fib4Data_Mitarbeiter WHERE " + MitarbeiterPlatzhalterFilter + " AND Nachname $ @Name AND Status = @Status", SuchStrenge.Strukturiert);
    buffer[20] = new SuchDef("MitarbeiterVornameNameUndStatus", Rx($@"\A(?<Vollname>(?<Vorname>{Name})\s+(?<Name>{Name}))\s+(?<Status>{Mitarbeiterstatus})\z"), Categories.Mitarbeiter, ["Vorname", "Name", "Status"], typeof(MitarbeiterDto), "SELECT ID FROM Fib4Data_Mitarbeiter WHERE " + MitarbeiterPlatzhalterFilter + " AND ((Nachname $ @Name AND Vorname $ @Vorname) OR (Nachname $ @Vorname AND Vorname $ @Name)) AND Status = @Status", SuchStrenge.Strukturiert);
    buffer[21] = new SuchDef("MitarbeiterNummer", Rx($@"\A(?<Nummer>{Nummer})\z"), Categories.Mitarbeiter, ["Nummer"], typeof(MitarbeiterDto), "SELECT ID FROM Fib4Data_Mitarbeiter WHERE " + MitarbeiterPlatzhalterFilter + " AND Nummer $ @Nummer", SuchStrenge.Strukturiert);
    buffer[22] = new SuchDef("VSNRUndVertragsnehmerName", Rx($@"\A(?<VSNR>{Policenummer})\s(?<Name>{Name})\z"), Categories.Vertraege, ["VSNR", "Name"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE Policenummer $ @VSNR AND VNNachname $ @Name", SuchStrenge.Strukturiert);
    // The first word after the policy number is captured as Name and the second as Vorname;
    // VertragsnehmerNamenSql accepts either order anyway.
    buffer[23] = new SuchDef("VSNRVornameUndNachnameDesVertragsnehmers", Rx($@"\A(?<VSNR>{Policenummer})\s(?<Vollname>(?<Name>{Name})\s(?<Vorname>{Name}))\z"), Categories.Vertraege, ["VSNR", "Name", "Vorname"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE " + VertragsnehmerNamenSql, SuchStrenge.Strukturiert);
    buffer[24] = new SuchDef("VSNRVornameNachnameUndGesellschaftsKuerzel", Rx($@"\A(?<VSNR>{Policenummer})\s(?<Vollname>(?<Name>{Name})\s(?<Vorname>{Name}))\s(?<Kuerzel>{WordName})\z"), Categories.Vertraege, ["VSNR", "Name", "Vorname", "Kuerzel"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE " + VertragsnehmerNamenSql + " AND GesKurz $ @Kuerzel", SuchStrenge.Strukturiert);
    buffer[25] = new SuchDef("VSNRVornameNachnameUndGesellschaftsnummer", Rx($@"\A(?<VSNR>{Policenummer})\s(?<Vollname>(?<Name>{Name})\s(?<Vorname>{Name}))\s(?<GesNr>{Nummer})\z"), Categories.Vertraege, ["VSNR", "Name", "Vorname", "GesNr"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE " + VertragsnehmerNamenSql + " AND GesNr $ @GesNr", SuchStrenge.Strukturiert);
    // The same plate pattern feeds this contract definition and KundenKFZKennzeichen, so one input
    // can fill both categories. KFZ accepts shapes like "M AB 123" or "123 ABC", and IgnoreCase
    // lets lower-case letters match too.
    buffer[26] = new SuchDef("KFZKennzeichen", Rx($@"\A(?<KFZ>{KFZ})\z"), Categories.Vertraege, ["KFZ"], typeof(VertragsDto), "SELECT v.ID FROM Fib4Data_Vertrag AS v JOIN VersKFZ kfz ON v.ID = kfz.KFZ_Policeref WHERE kfz.KFZ_Kennz $ @KFZ", SuchStrenge.Strukturiert);
    // Beginndatum is compared inclusively on both ends; the two dates may be joined by a hyphen or
    // whitespace.
    buffer[27] = new SuchDef("SpartengruppeMandantUndZeitraum", Rx($@"\A(?<Spartengruppe>{Spartengruppe})\s+(?<MNr>\d{{1,20}})\s+(?<Von>{Datum})[\-\s](?<Bis>{Datum})\z"), Categories.Vertraege, ["Spartengruppe", "MNr", "Von", "Bis"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE Spartengruppe $ @Spartengruppe AND MandantNr = @MNr AND Beginndatum >= @Von AND Beginndatum <= @Bis", SuchStrenge.Strukturiert);
    // [.\w\s\W] covers every character, so anything of four or more characters after the leading
    // number and a space is taken as policy number.
    buffer[28] = new SuchDef("MandantennummerUndVSNR", Rx($@"\A(?<MandantNr>\d{{1,20}})\s(?<VSNR>[.\w\s\W]{{4,}})\z"), Categories.Vertraege, ["MandantNr", "VSNR"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE Policenummer $ @VSNR AND MandantNr = @MandantNr", SuchStrenge.Strukturiert);
    buffer[29] = new SuchDef("Kundenkennzeichen", Rx(@"\A(?<Kennzeichen>[0-9A-ZÄÖÜß.´`\-%*?\s]{1,})\z"), Categories.Haushalte | Categories.Firmen, ["Kennzeichen"], typeof(KundenDto), "SELECT ID FROM Fib4Data_Kunde WHERE Kennzeichen $ @Kennzeichen AND " + KundenPlatzhalterFilter, SuchStrenge.Fallback);
    // Returns the policy holder's customer ID (VN_KID), with the marker filter applied through the
    // k alias.
    buffer[30] = new SuchDef("KundenKFZKennzeichen", Rx($@"\A(?<KFZ>{KFZ})\z"), Categories.Haushalte | Categories.Firmen, ["KFZ"], typeof(KundenDto), "SELECT v.VN_KID AS ID FROM Fib4Data_Vertrag AS v JOIN VersKFZ kfz ON v.ID = kfz.KFZ_Policeref JOIN Kunden AS k ON k.ID = v.VN_KID WHERE kfz.KFZ_Kennz $ @KFZ AND " + KundenPlatzhalterFilterMitAlias, SuchStrenge.Strukturiert);
    buffer[31] = new SuchDef("KundenVornameUndNachname", Rx($@"\A(?<Vollname>(?<Vorname>{Name})\s+(?<Name>{Name}))\z"), Categories.Haushalte | Categories.Firmen, ["Vorname", "Name"], typeof(KundenDto), KundenSql + " " + KundenNamenSql, SuchStrenge.Strukturiert);
    buffer[32] = new SuchDef("KundenVornameNachnameUndGeburtsdatum", Rx($@"\A(?<Vollname>(?<Vorname>{Name})\s+(?<Name>{Name}))\s+(?<Geburtsdatum>{Datum})\z"), Categories.Haushalte | Categories.Firmen, ["Vorname", "Name", "Geburtsdatum"], typeof(KundenDto), KundenSql + " " + KundenNamenSql + " AND p.Geburtsdatum = @Geburtsdatum", SuchStrenge.Strukturiert);
    buffer[33] = new SuchDef("KundenVornameNachnameUndPLZ", Rx($@"\A(?<Vollname>(?<Vorname>{Name})\s+(?<Name>{Name}))\s+(?<Plz>[0-9]{{1,5}})\z"), Categories.Haushalte | Categories.Firmen, ["Vorname", "Name", "Plz"], typeof(KundenDto), KundenSql + " " + KundenNamenSql + " AND k.Postleitzahl $ @Plz", SuchStrenge.Strukturiert);
    buffer[34] = new SuchDef("KundenVornameNachnamePLZUndGeburtsdatum", Rx($@"\A(?<Vollname>(?<Vorname>{Name})\s+(?<Name>{Name}))\s+(?<Plz>[0-9]{{1,5}})\s+(?<Geburtsdatum>{Datum})\z"), Categories.Haushalte | Categories.Firmen, ["Vorname", "Name", "Plz", "Geburtsdatum"], typeof(KundenDto), KundenSql + " " + KundenNamenSql + " AND k.Postleitzahl $ @Plz AND p.Geburtsdatum = @Geburtsdatum", SuchStrenge.Strukturiert);
    // The single word may be first or last name; WordName keeps it to one word so the date is not
    // absorbed into it.
    buffer[35] = new SuchDef("KundenNameUndGeburtsdatum", Rx($@"\A(?<Name>{WordName})\s+(?<Geburtsdatum>{Datum})\z"), Categories.Haushalte | Categories.Firmen, ["Name", "Geburtsdatum"], typeof(KundenDto), KundenSql + " (p.Vorname $ @Name OR p.[Name] $ @Name) AND p.Geburtsdatum = @Geburtsdatum", SuchStrenge.Strukturiert);
    buffer[36] = new SuchDef("KundenNameUndPLZ", Rx($@"\A(?<Name>{WordName})\s+(?<Plz>[0-9]{{1,5}})\z"), Categories.Haushalte | Categories.Firmen, ["Name", "Plz"], typeof(KundenDto), KundenSql + " (p.Vorname $ @Name OR p.[Name] $ @Name) AND k.Postleitzahl $ @Plz", SuchStrenge.Strukturiert);
    buffer[37] = new SuchDef("KundenNameGeburtsdatumUndPLZ", Rx($@"\A(?<Name>{WordName})\s+(?<Geburtsdatum>{Datum})\s+(?<Plz>[0-9]{{1,5}})\z"), Categories.Haushalte | Categories.Firmen, ["Name", "Geburtsdatum", "Plz"], typeof(KundenDto), KundenSql + " (p.Vorname $ @Name OR p.[Name] $ @Name) AND k.Postleitzahl $ @Plz AND p.Geburtsdatum = @Geburtsdatum", SuchStrenge.Strukturiert);
    // Two alternatives share the Agenturnr group: any text after "AGENTUR ", or else a number of
    // up to nine digits or wildcards. Search raises the first form to Spezifisch.
    buffer[38] = new SuchDef("Agenturnummer", Rx($@"\A(?:AGENTUR\s+(?<Agenturnr>.+)|(?<Agenturnr>{Nummer}))\z"), Categories.Vertraege, ["Agenturnr"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE Agenturnummer $ @Agenturnr", SuchStrenge.Strukturiert);
    // Sparte is compared with = whatever wildcards the input holds, and the Spezifisch rank lets
    // this outrank plain name searches on contracts.
    buffer[39] = new SuchDef("SparteUndName", Rx($@"\A(?<Sparte>{Sparte})\s+(?<Name>{Name})\z"), Categories.Vertraege, ["Sparte", "Name"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE Sparte = @Sparte AND VNNachname $ @Name", SuchStrenge.Spezifisch);
    buffer[40] = new SuchDef("SparteVornameUndName", Rx($@"\A(?<Sparte>{Sparte})\s+(?<Vollname>(?<Vorname>{Name})\s+(?<Name>{Name}))\z"), Categories.Vertraege, ["Sparte", "Vorname", "Name"], typeof(VertragsDto), "SELECT ID FROM Fib4Data_Vertrag WHERE Sparte = @Sparte AND ((VNVorname $ @Vorname AND VNNachname $ @Name) OR (VNVorname $ @Name AND VNNachname $ @Vorname))", SuchStrenge.Spezifisch);
    // Same pattern as KundenVornameUndName, but it searches policy holders, insured persons and
    // beneficiaries and returns contract IDs.
    buffer[41] = new SuchDef("PersonVornameUndNachname", Rx($@"\A(?<Vollname>(?<Vorname>{Name})\s+(?<Name>{Name}))\z"), Categories.Vertraege, ["Vorname", "Name"], typeof(VertragsDto), VertraegePersonSql, SuchStrenge.Strukturiert);

    return res;
  }

  /// <summary>
  /// After an optional leading space or hyphen, two or more letters, marks, digits, name
  /// punctuation, wildcards, &amp; or whitespace. Because whitespace is allowed, Vorname\s+Name
  /// splits greedily: "aa bb cc" gives Vorname "aa bb" and Name "cc".
  /// </summary>
  private static readonly string Name
    = @"[\s\-]?[\p{L}\p{M}0-9.'’´`\-%*?_&\s]{2,}";

  private static readonly string WordName
    = @"[\s\-]?[\p{L}\p{M}0-9.'’´`\-%*?_&]{2,}";

  /// <summary>
  /// Up to nine digits or wildcards; the patterns anchor it with \A and \z, so longer numbers do
  /// not match.
  /// </summary>
  private static readonly string Nummer
    = @"[\d%*?_]{1,9}";

  private static readonly string VSNR
    = @"([\d]{4,7})|([.\w\s\-/,\?\\%_*]{3,31})";

  /// <summary>
  /// The lookahead requires at least one digit or wildcard, so a four-letter word alone is not
  /// taken as a policy number.
  /// </summary>
  private static readonly string Policenummer
    = @"(?=.*[\d%*_?])[.\w\s\-/,\?\\%_*]{4,31}";

  private static readonly string KFZ
    = @"[A-Z]{1,3}[\s\-\.]{1}[A-Z]{1,2}[\s\-\.]{1}[\d]{1,4}|[\d]{3}[\s\.\-]{1}[A-Z]{3}";

  /// <summary>
  /// Day and month with one or two digits and a four-digit year; Value checks that the date exists.
  /// </summary>
  private static readonly string Datum
    = @"\d{1,2}\.\d{1,2}\.\d{4}";

  /// <summary>
  /// Ends with AND so each definition appends only its own condition, which makes the marker filter
  /// part of every customer name search.
  /// </summary>
  private const string KundenSql
    = @"SELECT DISTINCT kp.KundenID AS ID
FROM KundenPersonen kp
JOIN Kunden k ON k.ID = kp.KundenID
JOIN Person p ON p.ID = kp.PersonID
WHERE ISNULL(k.Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt') AND";

  private const string KundenPlatzhalterFilter = "ISNULL(Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')";
  private const string KundenPlatzhalterFilterMitAlias = "ISNULL(k.Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')";
  private const string GesellschaftPlatzhalterFilter = "ISNULL(Name, '') <> 'Neue' + CHAR(255) + 'Gesellschaft'";
  private const string ProduktPlatzhalterFilter = "ISNULL(Langbezeichnung, '') <> 'Neues' + CHAR(255) + 'Produkt'";
  private const string ProduktPlatzhalterFilterMitAlias = "ISNULL(p.Langbezeichnung, '') <> 'Neues' + CHAR(255) + 'Produkt'";
  private const string KundenNamenSql = @"((p.[Name] $ @Name AND p.Vorname $ @Vorname) OR (p.[Name] $ @Vorname AND p.Vorname $ @Name))";

  private const string VertragsSql
    = @"SELECT ID FROM Fib4Data_Vertrag WHERE";

  private const string VertragsnehmerNamenSql
    = @"Policenummer $ @VSNR AND ((VNNachname $ @Name AND VNVorname $ @Vorname) OR (VNNachname $ @Vorname AND VNVorname $ @Name))";

  private const string MitarbeiterSql
    = @"SELECT ID FROM Fib4Data_Mitarbeiter WHERE";
  private const string MitarbeiterPlatzhalterFilter
    = "ISNULL(Nachname, '') <> 'Neuer' + CHAR(255) + 'Mitarbeiter'";
  private const string MitarbeiterNamenSql
    = @"(Nachname $ @Name AND Vorname $ @Vorname) OR (Nachname $ @Vorname AND Vorname $ @Name)";

  /// <summary>
  /// Contracts whose policy holder, insured person or beneficiary has the given name in either
  /// order; UNION also removes duplicate contract IDs.
  /// </summary>
  private const string VertraegePersonSql = @"SELECT ID
FROM Fib4Data_Vertrag
WHERE ((VNNachname $ @Name AND VNVorname $ @Vorname) OR (VNNachname $ @Vorname AND VNVorname $ @Name))
UNION
SELECT VertraegeVP.VID
FROM VertraegeVP
JOIN Person AS vp ON vp.ID = VertraegeVP.VPID
WHERE (vp.[Name] $ @Name AND vp.Vorname $ @Vorname) OR (vp.[Name] $ @Vorname AND vp.Vorname $ @Name)
UNION
SELECT VertraegeBeguenstigtP.VID
FROM VertraegeBeguenstigtP
JOIN Person AS bp ON bp.ID = VertraegeBeguenstigtP.BeguenstigtID
WHERE (bp.[Name] $ @Name AND bp.Vorname $ @Vorname) OR (bp.[Name] $ @Vorname AND bp.Vorname $ @Name)";

  /// <summary>
  /// One search definition: the regex decides whether it applies, Groups lists the groups that must
  /// have matched, DtoType selects the loader, Sql returns one ID column, and Strenge ranks it
  /// against other matches.
  /// </summary>
  private sealed record SuchDef(string Name, Regex Pattern, Categories Categories, string[] Groups, Type DtoType, string Sql, SuchStrenge Strenge = SuchStrenge.Strukturiert);
  /// <summary>
  /// Search compares these numerically, so declaration order sets the rank: Spezifisch beats
  /// Strukturiert, which beats Fallback.
  /// </summary>
  private enum SuchStrenge { Fallback, Strukturiert, Spezifisch }

  /// <summary>
  /// Runs one matched definition: it binds regex groups to SQL parameters and tries the search
  /// cache where allowed. Otherwise it executes the SQL with category filters and a row cap. It
  /// loads only IDs not yet loaded in this search.
  /// </summary>
  private sealed class Suche {
    public Suche(SearchService2 parent, SuchDef searchCase, string q, Match match, Categories categories, Subcats subcategories, HashSet<(Type DtoType, decimal Id)> geladen, Suchergebnis ergebnis) {
      this.geladen = geladen;
      this.ergebnis = ergebnis;
      this.parent = parent;
      Def = searchCase;
      this.match = match;
      this.categories = categories;
      ausgelaufene = subcategories.HasFlag(Subcats.AusgelaufeneVertraege);
      // The choice between = and LIKE depends on the whole query text, not just the bound group;
      // one wildcard anywhere turns every $ into LIKE.
      exact = !q.Contains('%') && !q.Contains('_') && !q.Contains('*') && !q.Contains('?');
      // Fails fast when a declared group took no part in the match, such as a group inside a regex
      // alternative that was not taken.
      foreach (string name in searchCase.Groups) {
        if (!match.Groups[name].Success) { throw new InvalidOperationException($"SuchDef {searchCase.Name}: Regex-Gruppe '{name}' fehlt."); }
      }
    }

    private readonly SearchService2 parent;
    private readonly SuchDef Def;
    private readonly Match match;
    private readonly bool exact;
    private readonly Categories categories;
    private readonly bool ausgelaufene;
    private readonly HashSet<(Type DtoType, decimal Id)> geladen;
    private readonly Suchergebnis ergebnis;

    private static readonly Regex SqlParameter = new(@"(?<!@)@(?<Name>[A-Za-z_][A-Za-z0-9_]*)", RegexOptions.Compiled);
    public async Task<IEnumerable<AgentaDto>> Execute() {
      // The multi-part name rewrite runs before parameter discovery, so the @Vollname it
      // introduces is checked and bound like the others.
      string sql = MehrteiligeNamen(Def.Sql);
      List<string> parameter = [.. SqlParameter.Matches(sql).Select(m => m.Groups["Name"].Value).Distinct()];
      foreach (string groupName in parameter) {
        if (!match.Groups[groupName].Success) {
          throw new InvalidOperationException($"SuchDef {Def.Name}: SQL-Parameter '@{groupName}' hat keine Regex-Gruppe.");
        }
      }
      // The cache is bypassed whenever a filter it cannot express applies: contracts without
      // expired ones, or customers of only one type. Every other definition asks the cache first,
      // and a null answer falls through to SQL.
      decimal[]? cachedIds = typeof(VertragsDto).IsAssignableFrom(Def.DtoType) && !ausgelaufene
        || typeof(KundenDto).IsAssignableFrom(Def.DtoType) && (categories & (Categories.Haushalte | Categories.Firmen)) != (Categories.Haushalte | Categories.Firmen)
          ? null
          : await TryCache();
      if (cachedIds is not null) {
        return await Laden(cachedIds);
      }

      // Parameters are passed as alternating names and values, in the order they first appear in
      // the SQL.
      List<object> parameters = [];
      foreach (string name in parameter) {
        parameters.Add("@" + name);
        parameters.Add(Value(name));
      }
      string filteredSql = sql.Replace("$", exact ? "=" : "LIKE");
      // At this point exactly one of Haushalte and Firmen is requested, because customer
      // definitions are skipped when neither is. The hits are therefore narrowed by Kunden.Typ to
      // that type.
      if (typeof(KundenDto).IsAssignableFrom(Def.DtoType) && (categories & (Categories.Haushalte | Categories.Firmen)) != (Categories.Haushalte | Categories.Firmen)) {
        filteredSql = $"SELECT Treffer.ID FROM ({filteredSql}) AS Treffer JOIN Kunden AS k ON k.ID=Treffer.ID WHERE k.Typ=@SuchKundentyp";
        parameters.AddRange(["@SuchKundentyp", (int)(categories.HasFlag(Categories.Firmen) ? KundenTyp.Firma : KundenTyp.Haushalt)]);
      }
      // Without the expired-contracts flag, contracts that ended before today are removed; an open
      // end date counts as active.
      if (typeof(VertragsDto).IsAssignableFrom(Def.DtoType) && !ausgelaufene) {
        filteredSql = $"SELECT Treffer.ID FROM ({filteredSql}) AS Treffer JOIN Vertraege AS v ON v.ID=Treffer.ID WHERE v.Endedatum IS NULL OR v.Endedatum>=CONVERT(date,GETDATE())";
      }
      // The cap comes last, so it counts IDs after both filters; ORDER BY 1 keeps the lowest IDs
      // when more qualify.
      filteredSql = BegrenzeAuf100Ids(filteredSql);
      // Aktive Verträge werden schon in SQL ausgewählt; nur jedes Ergebnis wird maximal einmal geladen.
      // Datenbankseitige Deduplizierung verhindert riesige Zwischenmengen in der Anwendung.
      List<decimal> foundIds = parent.Connection.ExecuteList<decimal>(filteredSql, [.. parameters]);
      return await Laden([.. foundIds.Distinct()]);
    }

    private string MehrteiligeNamen(string sql) {
      if (!match.Groups["Vollname"].Success || (!match.Groups["Vorname"].Value.Trim().Contains(' ') && !match.Groups["Name"].Value.Trim().Contains(' '))) {
        return sql;
      }
      // Each tuple is a first-name/last-name column pair used by the templates. The four Replace
      // calls cover both operand orders of both conjunctions, so every name template is fully
      // rewritten.
      return new[] { ("p.Vorname", "p.[Name]"), ("Vorname", "Nachname"), ("VNVorname", "VNNachname"), ("vp.Vorname", "vp.[Name]"), ("bp.Vorname", "bp.[Name]") }
        .Aggregate(sql, (aktuell, feld) => {
          string same = $"CONCAT({feld.Item1},' ',{feld.Item2}) $ @Vollname";
          string reverse = $"CONCAT({feld.Item2},' ',{feld.Item1}) $ @Vollname";
          return aktuell.Replace($"{feld.Item2} $ @Name AND {feld.Item1} $ @Vorname", same)
            .Replace($"{feld.Item1} $ @Vorname AND {feld.Item2} $ @Name", same)
            .Replace($"{feld.Item2} $ @Vorname AND {feld.Item1} $ @Name", reverse)
            .Replace($"{feld.Item1} $ @Name AND {feld.Item2} $ @Vorname", reverse);
        });
    }
    /// <summary>
    /// Begrenzt is set from the raw count before deduplication, so reaching the cap marks the whole
    /// result as possibly incomplete. geladen.Add returns false for pairs already loaded, which
    /// drops them here.
    /// </summary>
    private async Task<IEnumerable<AgentaDto>> Laden(decimal[] ids) {
      if (ids.Length >= MaxIdsProSuchDef) {
        ergebnis.Begrenzt = true;
      }
      decimal[] neueIds = [.. ids.Where(id => geladen.Add((Def.DtoType, id)))];
      return await parent.LoadObjectsByIds(Def.DtoType, neueIds);
    }

    /// <summary>
    /// Uses only the first declared group's value as cache filter, keyed by the definition name; a
    /// definition without groups never uses the cache.
    /// </summary>
    private async Task<decimal[]?> TryCache() {
      if (Def.Groups.Length == 0) {
        return null;
      }
      string filter = Value(Def.Groups[0]).ToString() ?? "";
      return await parent.searchCache.Search(Def.Name, filter, exact, MaxIdsProSuchDef);
    }

    private static string BegrenzeAuf100Ids(string sql) => $"SELECT DISTINCT TOP ({MaxIdsProSuchDef}) * FROM ({sql}) AS Treffer ORDER BY 1";

    /// <summary>
    /// Trims and turns user wildcards into SQL ones, * into % and ? into _, so " Mei* " becomes
    /// "Mei%".
    /// </summary>
    private object Value(string name) {
      string value = match.Groups[name].Value.Trim().Replace('*', '%').Replace('?', '_');
      // Whitespace runs collapse to one space so the value can equal the CONCAT(a,' ',b) built in
      // SQL.
      if (name == "Vollname") {
        return Regex.Replace(value, @"\s+", " ");
      }
      if (name == "Geburtsdatum" || name == "Von" || name == "Bis") {
        // Both single-digit and padded day and month are accepted, for example "1.2.1990" and
        // "01.02.1990". A date that does not exist ("31.2.1990") is sent as NULL, matching nothing.
        return DateTime.TryParseExact(value, new[] { "d.M.yyyy", "dd.MM.yyyy" }, CultureInfo.GetCultureInfo("de-DE"), DateTimeStyles.None, out DateTime datum) ? datum : DBNull.Value;
      }
      return value;
    }
  }

  /// <summary>
  /// Dispatches on the DTO type to the service that loads it; an empty ID array returns without any
  /// service call.
  /// </summary>
  private async Task<IEnumerable<AgentaDto>> LoadObjectsByIds(Type dtoType, decimal[] ids) {
    if (ids.Length == 0) {
      return [];
    }

    if (typeof(KundenDto).IsAssignableFrom(dtoType)) {
      return await ks.Get(ids);
    }

    if (typeof(VertragsDto).IsAssignableFrom(dtoType)) {
      return await vs.Get(ids);
    }

    if (typeof(Fib4ProduktDto).IsAssignableFrom(dtoType)) {
      return await ps.Get(ids);
    }

    if (typeof(BueroDto).IsAssignableFrom(dtoType)) {
      return await bs.Get(ids);
    }

    if (typeof(MitarbeiterDto).IsAssignableFrom(dtoType)) {
      return await ms.Get(ids);
    }

    if (typeof(GesellschaftsDto).IsAssignableFrom(dtoType)) {
      return await gs.Get(ids);
    }

    // Property IDs are converted to int, and the explicit decimal conversion throws
    // OverflowException for values outside the int range.
    if (typeof(ImmobilienDto).IsAssignableFrom(dtoType)) {
      return await immos.Get(ids.Select(id => (int)id).ToArray());
    }

    // A DtoType without a branch here makes every search using that definition throw.
    throw new InvalidOperationException("Unsupported type: " + dtoType.Name);
  }
}
