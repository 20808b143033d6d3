/*
 * Keeps an in-memory index of normalized values for three searchable areas (customer surnames,
 * employee names, policy numbers), rebuilt from the database every 30 minutes by Run and answered
 * through Search. Each rebuild queries all three areas and publishes them together as one
 * snapshot. Search looks the normalized value up in that snapshot, re-checks the hits against the
 * database, then adds IDs of rows changed since the snapshot's start time. Any case the cache
 * cannot answer returns null.
 */
using System.Data;
using BJ.DB;
using BJ.Collections;
using System.Globalization;
using System.Linq;

namespace Alnolin.Agenta.DB;

public class SearchCacheService : ISearchCacheService
{
    private readonly IFib4ConnectionFactory connections;
    /// <summary>
    /// Replaced as a whole by Rebuild and never changed in place, so readers see either the old or
    /// the new snapshot; null until the first rebuild succeeds.
    /// </summary>
    private volatile SearchCacheSnapshot? current;

    /// <summary>
    /// Allows one rebuild at a time; Rebuild skips instead of waiting when it is held.
    /// </summary>
    private readonly SemaphoreSlim rebuildLock = new(1, 1);
    private static readonly TimeSpan RebuildIntervall = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Dictionary keys that differ only in case or diacritics compare equal under German phonebook
    /// rules.
    /// </summary>
    private static readonly StringComparer Vergleich =
        CultureInfo.GetCultureInfo("de-DE_phoneb").CompareInfo
            .GetStringComparer(CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);

    public SearchCacheService(IFib4ConnectionFactory connections)
    {
        this.connections = connections;
    }

    public async Task Run(CancellationToken stoppingToken)
    {
        await RebuildLoop(stoppingToken);
    }

    public async Task<decimal[]?> Search(string suchDef, string value, bool exact, int maxIds)
    {
        try
        {
            // Reads the field once so that the lookup and the delta query use the same snapshot
            // and CacheStand.
            var snap = current;
            if (snap == null)
            {
                return null;
            }

            var area = snap.Area(suchDef);
            if (area == null)
            {
                return null;
            }

            // Normalizing first lets short inputs with umlauts pass the length check: "Öz" becomes
            // "OEZ", length 3.
            var norm = Normalize(value);
            // Only exact queries of at least three normalized characters with no wildcard
            // characters are answered; BuildArea drops values shorter than three characters, so a
            // shorter key could never match.
            if (!exact ||
                value.IndexOfAny(['%', '_', '*', '?']) >= 0 ||
                norm.Length < 3)
            {
                return null;
            }

            var ids = area.Search(norm, exact, maxIds);

            // Cached IDs may be out of date, so only those the database still matches are kept.
            ids = await Validate(area.Def, ids, norm, exact, maxIds);

            // Catches rows created or changed after the snapshot was started, which the cache
            // cannot hold.
            var updatedIds = await SearchUpdated(area.Def, norm, exact, snap.CacheStand, maxIds);

            // Validated cache hits come first, then new IDs, without duplicates, up to maxIds.
            ids = [.. ids.Concat(updatedIds).Distinct().Take(maxIds)];

            return ids;
        }
        catch (Exception)
        {
            // Database or lookup errors are reported the same way as a cache miss.
            return null;
        }
    }

    private async Task RebuildLoop(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // A failed rebuild is ignored and the previous snapshot stays in use until the
                // next attempt.
                await Rebuild(ct);
            }
            catch (Exception)
            {
            }

            try
            {
                // Cancellation ends the wait early, and the loop condition then stops the loop.
                await Task.Delay(RebuildIntervall, ct);
            }
            catch (TaskCanceledException)
            {
            }
        }
    }

    private record SearchCacheSnapshot(
        DateTime CacheStand,
        CacheArea KundenNachname,
        CacheArea MitarbeiterName,
        CacheArea Policennummer)
    {
        /// <summary>
        /// The keys must match the Name strings in CacheDef; unknown keys give null, which Search
        /// treats as not cached.
        /// </summary>
        public CacheArea? Area(string suchDef) => suchDef switch
        {
            "KundenNachname" => KundenNachname,
            "MitarbeiterName" => MitarbeiterName,
            "Policenummer" => Policennummer,
            _ => null
        };
    }

    private record SearchCacheEntry(
        decimal Id,
        string Value,
        string Norm);

    /// <summary>
    /// Read-only index for one area, mapping each normalized value to the distinct IDs that carry
    /// it.
    /// </summary>
    private class CacheArea
    {
        private readonly Dictionary<string, decimal[]> exact;

        public CacheDef Def { get; }
        public int Count { get; }

        public CacheArea(
            CacheDef def,
            List<SearchCacheEntry> entries)
        {
            Def = def;
            Count = entries.Count;

            // Entries whose Norm compares equal under Vergleich share one key, and their IDs are
            // merged without duplicates.
            exact = entries
                .GroupBy(e => e.Norm, Vergleich)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(e => e.Id).Distinct().ToArray(),
                    Vergleich);
        }

        public decimal[] Search(
            string norm,
            bool exactSearch,
            int maxIds)
        {
            if (!exact.TryGetValue(norm, out var ids))
            {
                return [];
            }

            // Returns the array stored in the dictionary, so callers must not modify it.
            return ids;
        }
    }

    private async Task Rebuild(CancellationToken ct)
    {
        // A timeout of zero returns false at once if another rebuild is running.
        var lockTaken = await rebuildLock.WaitAsync(0, ct);
        if (!lockTaken)
        {
            return;
        }

        try
        {
            // Taken before any query runs, so rows updated while the areas are being built are
            // still found by SearchUpdated.
            var cacheStand = DateTime.Now;

            var kunden = await BuildArea(CacheDef.KundenNachname, ct);
            var mitarbeiter = await BuildArea(CacheDef.MitarbeiterName, ct);
            var policennr = await BuildArea(CacheDef.Policennummer, ct);

            // Published only after all three areas were built; an exception in any of them leaves
            // the old snapshot.
            current = new SearchCacheSnapshot(
                cacheStand,
                kunden,
                mitarbeiter,
                policennr);

        }
        finally
        {
            rebuildLock.Release();
        }
    }

    /// <summary>
    /// Each call opens its own connection and loads the whole area through FullSql.
    /// </summary>
    private async Task<CacheArea> BuildArea(
        CacheDef def,
        CancellationToken ct)
    {
        using var cn = await connections.Open();
        var dt = await cn.FillAsync(def.FullSql);

        List<SearchCacheEntry> cacheEntries = [];
        foreach (var row in dt.Rows.OfType<DataRow>())
        {
            // Cancellation is checked per row, so a long table can be abandoned part-way through.
            ct.ThrowIfCancellationRequested();

            var wert = row.Get("Wert", "");
            var norm = Normalize(wert);

            // Applies the same three-character minimum as Search.
            if (norm.Length < 3)
            {
                continue;
            }

            var id = row.Get<decimal>("ID");

            cacheEntries.Add(new SearchCacheEntry(id, wert, norm));
        }

        return new CacheArea(def, cacheEntries);
    }

    private async Task<decimal[]> Validate(
            CacheDef def,
            decimal[] ids,
            string norm,
            bool exact,
            int maxIds)
    {
        // Returning early avoids building an IN clause with an empty list, which SQL rejects.
        if (ids.Length == 0)
        {
            return [];
        }

        using var cn = await connections.Open();

        // ValidationSql repeats FullSql's filters, so IDs whose row was deleted, renamed or
        // excluded since the rebuild drop out.
        var sql =
            $"{def.ValidationSql} " +
            $"AND {def.IdColumn} IN ({ids.Concatenate(",")}) " +
            $"AND {Condition(def, exact)}";

        var valid = cn.ExecuteList<decimal>(sql, "@Q", Pattern(norm, exact));

        return [.. valid.Distinct().Take(maxIds)];
    }

    /// <summary>
    /// Returns IDs whose rows carry an update date later than cacheStand and whose current value
    /// matches the query.
    /// </summary>
    private async Task<decimal[]> SearchUpdated(
           CacheDef def,
           string norm,
           bool exact,
           DateTime cacheStand,
           int maxIds)
    {
        using var cn = await connections.Open();

        var sql =
            $"{def.DeltaSql} AND {Condition(def, exact)}";

        var ids = cn.ExecuteList<decimal>(
            sql,
            "@Stand", cacheStand,
            "@Q", Pattern(norm, exact));

        return ids.Distinct().Take(maxIds).ToArray();
    }

    private static string Condition(CacheDef def, bool exact)
    {
        if (exact)
        {
            // Applies the same umlaut and ß substitutions as Normalize to the database value, so
            // "Müller" in the table matches the key "MUELLER".
            return $"REPLACE(REPLACE(REPLACE(REPLACE({def.ValueExpr}, N'Ä', 'AE'), N'Ö', 'OE'), N'Ü', 'UE'), N'ß', 'SS') = @Q";
        }

        return $"{def.ValueExpr} LIKE @Q";
    }

    /// <summary>
    /// An exact query passes the normalized value as is; otherwise it is wrapped in % for a
    /// substring LIKE.
    /// </summary>
    private static string Pattern(string norm, bool exact)
    {
        if (exact)
        {
            return norm;
        }

        return $"%{norm}%";
    }

    /// <summary>
    /// Holds the SQL for one area: FullSql loads ID and Wert, ValidationSql and DeltaSql return IDs
    /// only, and Condition appends an AND clause to the latter two.
    /// </summary>
    private record CacheDef(
        string Name,
        string FullSql,
        string ValidationSql,
        string DeltaSql,
        string IdColumn,
        string ValueExpr)
    {
        /// <summary>
        /// One customer can have several persons, so the same KundenID can appear under several
        /// names. Customers whose Kunden.Name is one of the two listed values are excluded.
        /// </summary>
        public static CacheDef KundenNachname => new(
            "KundenNachname",

            FullSql:
            "SELECT DISTINCT " +
            "kp.KundenID AS ID, " +
            "UPPER(LTRIM(RTRIM(p.Name))) AS Wert\n" +
            "FROM KundenPersonen kp\n" +
            "JOIN Kunden k ON k.ID = kp.KundenID\n" +
            "JOIN Person p ON p.ID = kp.PersonID\n" +
            "WHERE NULLIF(LTRIM(RTRIM(p.Name)), '') IS NOT NULL\n" +
            "  AND ISNULL(k.Name, '') NOT IN " +
            "('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')",

            ValidationSql:
            "SELECT DISTINCT kp.KundenID AS ID\n" +
            "FROM KundenPersonen kp\n" +
            "JOIN Kunden k ON k.ID = kp.KundenID\n" +
            "JOIN Person p ON p.ID = kp.PersonID\n" +
            "WHERE NULLIF(LTRIM(RTRIM(p.Name)), '') IS NOT NULL\n" +
            "  AND ISNULL(k.Name, '') NOT IN " +
            "('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')",

            DeltaSql:
            "SELECT DISTINCT kp.KundenID AS ID\n" +
            "FROM KundenPersonen kp\n" +
            "JOIN Person p ON p.ID = kp.PersonID\n" +
            "JOIN Kunden k ON k.ID = kp.KundenID\n" +
            "WHERE NULLIF(LTRIM(RTRIM(p.Name)), '') IS NOT NULL\n" +
            "  AND ISNULL(k.Name, '') NOT IN " +
            "('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')\n" +
            "  AND (p.Updatedatum > @Stand OR k.Updatedatum > @Stand)",

            IdColumn: "kp.KundenID",
            ValueExpr: "UPPER(LTRIM(RTRIM(p.Name)))");

        public static CacheDef MitarbeiterName => new(
            "MitarbeiterName",

            FullSql:
            "SELECT " +
            "ID, " +
            "UPPER(LTRIM(RTRIM(Name))) AS Wert\n" +
            "FROM Mitarbeiter\n" +
            "WHERE NULLIF(LTRIM(RTRIM(Name)), '') IS NOT NULL\n" +
            "  AND ISNULL(Name, '') <> 'Neuer' + CHAR(255) + 'Mitarbeiter'",

            ValidationSql:
            "SELECT ID\n" +
            "FROM Mitarbeiter\n" +
            "WHERE NULLIF(LTRIM(RTRIM(Name)), '') IS NOT NULL\n" +
            "  AND ISNULL(Name, '') <> 'Neuer' + CHAR(255) + 'Mitarbeiter'",

            DeltaSql:
            "SELECT ID\n" +
            "FROM Mitarbeiter\n" +
            "WHERE NULLIF(LTRIM(RTRIM(Name)), '') IS NOT NULL\n" +
            "  AND ISNULL(Name, '') <> 'Neuer' + CHAR(255) + 'Mitarbeiter'\n" +
            "  AND Updatedatum > @Stand",

            IdColumn: "ID",
            ValueExpr: "UPPER(LTRIM(RTRIM(Name)))");

        public static CacheDef Policennummer => new(
            "Policenummer",

            FullSql:
            "SELECT " +
            "ID, " +
            "UPPER(LTRIM(RTRIM(Policenummer))) AS Wert\n" +
            "FROM Fib4Data_Vertrag\n" +
            "WHERE NULLIF(LTRIM(RTRIM(Policenummer)), '') IS NOT NULL",

            ValidationSql:
            "SELECT ID\n" +
            "FROM Fib4Data_Vertrag\n" +
            "WHERE NULLIF(LTRIM(RTRIM(Policenummer)), '') IS NOT NULL",

            DeltaSql:
            "SELECT ID\n" +
            "FROM Fib4Data_Vertrag\n" +
            "WHERE NULLIF(LTRIM(RTRIM(Policenummer)), '') IS NOT NULL\n" +
            "  AND Updatedatum > @Stand",

            IdColumn: "ID",
            ValueExpr: "UPPER(LTRIM(RTRIM(Policenummer)))");
    }

    /// <summary>
    /// Trims, converts to upper case, and spells umlauts and ß as two letters: " müller " becomes
    /// "MUELLER".
    /// </summary>
    private static string Normalize(string value)
    {
        return value
            .Trim()
            .ToUpperInvariant()
            .Replace("Ä", "AE")
            .Replace("Ö", "OE")
            .Replace("Ü", "UE")
            .Replace("ß", "SS")
            .Replace("ẞ", "SS");
    }
}
