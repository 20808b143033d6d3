// Stand-in for SQL Server: rewrites the code's T-SQL into PostgreSQL 15 SQL at execution time.
// Works outside string literals and comments (they are masked first), by regular expressions and
// parenthesis matching. The functions and operators that stay as they are (GETDATE, ISNULL, +, ...)
// are created in PostgreSQL by compat.sql.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public static class TSqlTranslator
{
    const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
    const char Mark = '\u0001';

    static TSqlTranslator() => Regex.CacheSize = Math.Max(Regex.CacheSize, 100);

    public static string Translate(string sql)
    {
        var literals = new List<string>();
        string s = Mask(sql, literals);

        s = Regex.Replace(s, @"\[([^\]\r\n]+)\]", m => "\"" + m.Groups[1].Value.ToLowerInvariant() + "\"");
        s = Regex.Replace(s, @"(\bdbo|""dbo"")\s*\.\s*", "", I);
        s = Regex.Replace(s, @"\bSET\s+NOCOUNT\s+(ON|OFF)\s*;?", "", I);
        s = CreateRoutine(s);
        s = Declare(s);
        s = RowcountInsert(s);
        s = IfNotExistsInsert(s);
        // CURRENT_TIMESTAMP is the local datetime (without time zone) in SQL Server, like GETDATE()
        s = Regex.Replace(s, @"\bCURRENT_TIMESTAMP\b", "LOCALTIMESTAMP", I);
        s = Regex.Replace(s, @"\bWITH\s*\(\s*(UPDLOCK|HOLDLOCK|ROWLOCK|NOLOCK|READPAST|TABLOCK)(\s*,\s*(UPDLOCK|HOLDLOCK|ROWLOCK|NOLOCK|READPAST|TABLOCK))*\s*\)", "", I);
        s = Regex.Replace(s, @"\bOPTION\s*\(\s*RECOMPILE\s*\)", "", I);
        s = Regex.Replace(s, @"\bSET\s+IDENTITY_INSERT\s+([\w""]+)\s+ON\b", "", I);
        s = Regex.Replace(s, @"\bSET\s+IDENTITY_INSERT\s+([\w""]+)\s+OFF\b",
            m => $"CALL tsql_identity_sync('{m.Groups[1].Value.Trim('"').ToLowerInvariant()}')", I);
        s = Regex.Replace(s, @"(?<=[-+(,=*/<>]\s*|\bTHEN\s+|\bELSE\s+|\bSELECT\s+)CHAR\s*\(", "chr(", I);
        s = Regex.Replace(s, @"\b(DATEADD|DATEDIFF)\s*\(\s*(\w+)\s*,", m => $"{m.Groups[1].Value.ToLowerInvariant()}('{m.Groups[2].Value.ToLowerInvariant()}',", I);
        s = Regex.Replace(s, @"\bINSERT\s+(?!INTO\b)(?=[\w""#])", "INSERT INTO ", I);
        s = Regex.Replace(s, @"\bDELETE\s+(?!FROM\b)([\w"".#]+)(?=\s*(\bWHERE\b|;|$))", "DELETE FROM $1", I);
        s = Regex.Replace(s, @"\bEXEC(UTE)?\s+([\w"".]+)\s*([^;]*)", m =>
            $"SELECT * FROM {m.Groups[2].Value}({Regex.Replace(m.Groups[3].Value.TrimEnd(), @"@(\w+)\s*=(?!=)", "$1 => ")})", I);
        s = Batch(s);
        s = JoinedWrites(s);
        s = Output(s);
        s = Calls(s, "TRY_CAST", a => SplitAs(a[0]) is var (x, t) && Regex.IsMatch(t, @"^(decimal|numeric|int|bigint|smallint|money|float)", I)
            ? $"CAST(try_cast_numeric(({x})::text) AS {Type(t)})" : null);
        s = Calls(s, "CAST", a => SplitAs(a[0]) is var (x, t) ? $"CAST({x} AS {Type(t)})" : null);
        s = Calls(s, "CONVERT", a => a.Count == 3 && Regex.IsMatch(a[0], @"^\s*n?(var)?char\b", I)
            ? $"tsql_convert_varchar({a[1]}, {a[2]})"
            : a.Count >= 2 ? $"CAST({a[1]} AS {Type(a[0])})" : null);
        s = Calls(s, "CONCAT", a => $"CAST(concat({string.Join(",", a)}) AS citext)");
        s = Apply(s);
        s = OrderBy(s);
        s = Top(s);
        s = CreateTable(s);
        s = TempTables(s);

        return Unmask(s, literals);
    }

    // --- literals and comments --------------------------------------------------------------

    static string Mask(string sql, List<string> literals)
    {
        var sb = new StringBuilder(sql.Length);
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (c == '\'' || (c == 'N' && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !IsWord(sql[i - 1]))))
            {
                int start = c == 'N' ? i + 1 : i, j = start + 1;
                while (j < sql.Length && !(sql[j] == '\'' && (j + 1 >= sql.Length || sql[j + 1] != '\''))) j += sql[j] == '\'' ? 2 : 1;
                literals.Add(sql[start..Math.Min(j + 1, sql.Length)]);
                sb.Append(Mark).Append(literals.Count - 1).Append(Mark);
                i = j;
            }
            else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
                sb.Append('\n');
            }
            else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
            {
                int j = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = j < 0 ? sql.Length : j + 1;
                sb.Append(' ');
            }
            else sb.Append(c);
        }
        return sb.ToString();
    }

    static string Unmask(string s, List<string> literals) =>
        Regex.Replace(s, Mark + @"(\d+)" + Mark, m => literals[int.Parse(m.Groups[1].Value)]);

    static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#';

    // --- parentheses ------------------------------------------------------------------------

    /// <summary>Index of the parenthesis that closes the one at <paramref name="open"/>, or -1.</summary>
    static int Close(string s, int open)
    {
        for (int i = open, depth = 0; i < s.Length; i++)
        {
            if (s[i] == '(') depth++;
            else if (s[i] == ')' && --depth == 0) return i;
        }
        return -1;
    }

    /// <summary>End of the (sub)query that starts at <paramref name="from"/>: its closing parenthesis, a ';' or the end.</summary>
    static int QueryEnd(string s, int from)
    {
        for (int i = from, depth = 0; i < s.Length; i++)
        {
            if (s[i] == '(') depth++;
            else if (s[i] == ')' && --depth < 0) return i;
            else if (s[i] == ';' && depth == 0) return i;
        }
        return s.Length;
    }

    static List<string> SplitTop(string s, char sep = ',')
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '(') depth++;
            else if (s[i] == ')') depth--;
            else if (s[i] == sep && depth == 0) { parts.Add(s[start..i]); start = i + 1; }
        }
        parts.Add(s[start..]);
        return parts;
    }

    /// <summary>Rewrites every call name(...), innermost and rightmost first; rewrite returns null to keep a call.</summary>
    static string Calls(string s, string name, Func<List<string>, string?> rewrite)
    {
        var matches = Regex.Matches(s, $@"(?<![\w.""]){name}\s*\(", I).Reverse();
        foreach (Match m in matches)
        {
            int open = m.Index + m.Length - 1, close = Close(s, open);
            if (close < 0) continue;
            string? r = rewrite(SplitTop(s[(open + 1)..close]));
            if (r != null) s = s[..m.Index] + r + s[(close + 1)..];
        }
        return s;
    }

    static (string, string)? SplitAs(string arg)
    {
        var m = Regex.Matches(arg, @"\bAS\b", I).LastOrDefault(m => Balanced(arg[..m.Index]));
        return m == null ? null : (arg[..m.Index].Trim(), arg[(m.Index + 2)..].Trim());
    }

    static bool Balanced(string s) => s.Count(c => c == '(') == s.Count(c => c == ')');

    // --- statement shapes -------------------------------------------------------------------

    /// <summary>SELECT [DISTINCT] TOP n / TOP (n) -> LIMIT n at the end of the enclosing (sub)query.</summary>
    static string Top(string s)
    {
        var top = new Regex(@"(\bSELECT\s+(DISTINCT\s+)?)TOP\s*(\(\s*([^()]+?)\s*\)|(\d+|@\w+))\s*", I);
        for (Match m = top.Match(s); m.Success; m = top.Match(s))
        {
            string n = m.Groups[4].Success ? m.Groups[4].Value : m.Groups[5].Value;
            int end = QueryEnd(s, m.Index + m.Length);
            s = s[..m.Index] + m.Groups[1].Value + s[(m.Index + m.Length)..end].TrimEnd() + " LIMIT " + n + s[end..];
        }
        return s;
    }

    /// <summary>ORDER BY items (also in OVER and subqueries) sort NULL first ascending and last descending, as in SQL Server.</summary>
    static string OrderBy(string s)
    {
        foreach (Match m in Regex.Matches(s, @"\bORDER\s+BY\b", I).Reverse())
        {
            int start = m.Index + m.Length, end = QueryEnd(s, start);
            var items = SplitTop(s[start..end]).Select(x => x.TrimEnd() + (Regex.IsMatch(x, @"\bDESC\s*$", I) ? " NULLS LAST" : " NULLS FIRST") + x[x.TrimEnd().Length..]);
            s = s[..start] + string.Join(",", items) + s[end..];
        }
        return s;
    }

    /// <summary>OUTER APPLY x alias -> LEFT JOIN LATERAL x alias ON true; CROSS APPLY -> CROSS JOIN LATERAL.</summary>
    static string Apply(string s)
    {
        var apply = new Regex(@"\b(OUTER|CROSS)\s+APPLY\s*(?=[\w""(])", I);
        for (Match m = apply.Match(s); m.Success; m = apply.Match(s))
        {
            bool outer = m.Groups[1].Value.Equals("OUTER", StringComparison.OrdinalIgnoreCase);
            int i = m.Index + m.Length;
            var name = Regex.Match(s[i..], @"^[\w"".]*\s*");
            int close = Close(s, i + name.Length);
            if (close < 0) break;
            var alias = Regex.Match(s[(close + 1)..], @"^\s*(AS\s+)?(\w+|""[^""]+"")(\s*\([^()]*\))?", I);
            int end = close + 1 + alias.Length;
            s = s[..m.Index] + (outer ? "LEFT JOIN LATERAL " : "CROSS JOIN LATERAL ") + s[i..end] + (outer ? " ON true" : "") + s[end..];
        }
        return s;
    }

    /// <summary>
    /// A batch with variables and IF as plain statements (RisikenService.PersonRisikenUerberschreiben,
    /// ProdukteService.SaveNachhaltigkeit): DECLARE @v type [= x], SET @v = x and SELECT @v = x keep the value in the
    /// transaction-local setting tsql.v, read back where @v stands. IF cond [BEGIN ... END] guards each statement
    /// it holds (INSERT ... VALUES -> INSERT ... SELECT ... WHERE, UPDATE/DELETE/SELECT -> WHERE ... AND);
    /// a block's condition is taken once, before its first statement. IF cond statement ELSE statement (the upserts of
    /// VertragsService: IF EXISTS (...) UPDATE ... ELSE INSERT ...) takes the condition once and guards both.
    /// </summary>
    static string Batch(string s)
    {
        var vars = Regex.Matches(s, @"\bDECLARE\s+@(\w+)\s+([^;=]+?)\s*(=[^;]*)?;", I).ToDictionary(m => m.Groups[1].Value.ToLowerInvariant(), m => Type(m.Groups[2].Value));
        var parts = SplitTop(s, ';');
        if (vars.Count == 0 && !parts.Any(p => Regex.IsMatch(p, @"^\s*IF\b", I))) return s;
        string Vars(string x) => Regex.Replace(x, @"@(\w+)\b", m => vars.TryGetValue(m.Groups[1].Value.ToLowerInvariant(), out var t)
            ? $"CAST(nullif(current_setting('tsql.{m.Groups[1].Value.ToLowerInvariant()}'), '') AS {t})" : m.Value);
        string Set(string v, string x) => $"SELECT set_config('tsql.{v.ToLowerInvariant()}', coalesce(CAST(({Vars(x)}) AS text), ''), true)";
        string Guard(string x, string? g)
        {
            var set = Regex.Match(x, @"^\s*(SET|SELECT)\s+@(\w+)\s*=\s*(.*)$", I | RegexOptions.Singleline);
            if (set.Success && vars.ContainsKey(set.Groups[2].Value.ToLowerInvariant())) x = Set(set.Groups[2].Value, set.Groups[3].Value);
            else if (Regex.Match(x, @"^\s*DECLARE\s+@(\w+)[^=]*(=(.*))?$", I | RegexOptions.Singleline) is { Success: true } d) x = Set(d.Groups[1].Value, d.Groups[2].Success ? d.Groups[3].Value : "NULL");
            else x = Vars(x);
            if (g == null) return x;
            var ins = Regex.Match(x, @"^(\s*INSERT\s+INTO\s+[\w"".]+\s*\([^()]*\))\s*VALUES\s*\((.*)\)\s*$", I | RegexOptions.Singleline);
            if (ins.Success) return $"{ins.Groups[1].Value} SELECT {ins.Groups[2].Value} WHERE {g}";
            var w = Regex.Matches(x, @"\bWHERE\b", I).LastOrDefault(m => Balanced(x[..m.Index]));
            return w == null ? $"{x} WHERE {g}" : $"{x[..(w.Index + 5)]} ({x[(w.Index + 5)..]}) AND {g}";
        }
        var result = new List<string>();
        for (int i = 0; i < parts.Count; i++)
        {
            var m = Regex.Match(parts[i], @"^\s*IF\b", I);
            if (!m.Success) { result.Add(Guard(parts[i], null)); continue; }
            string rest = parts[i][m.Length..];
            var kw = Regex.Matches(rest, @"\b(BEGIN|INSERT|UPDATE|DELETE|SELECT|SET)\b", I).First(k => Balanced(rest[..k.Index]));
            string cond = Vars(rest[..kw.Index].Trim());
            string flag = $"tsql.if{i}", then = rest[kw.Index..];
            var els = Regex.Matches(then, @"\bELSE\s+(?=(INSERT|UPDATE|DELETE)\b)", I).FirstOrDefault(e => Balanced(then[..e.Index]));
            if (els != null)
            {
                result.Add($"SELECT set_config('{flag}', CASE WHEN {cond} THEN '1' ELSE '' END, true)");
                result.Add(Guard(then[..els.Index], $"current_setting('{flag}') = '1'"));
                result.Add(Guard(then[(els.Index + els.Length)..], $"current_setting('{flag}') <> '1'"));
                continue;
            }
            if (!kw.Value.Equals("BEGIN", StringComparison.OrdinalIgnoreCase)) { result.Add(Guard(then, $"({cond})")); continue; }
            result.Add($"SELECT set_config('{flag}', CASE WHEN {cond} THEN '1' ELSE '' END, true)");
            parts[i] = rest[(kw.Index + kw.Length)..];
            for (; i < parts.Count && !Regex.IsMatch(parts[i], @"^\s*END\s*$", I); i++)
                if (parts[i].Trim().Length > 0) result.Add(Guard(parts[i], $"current_setting('{flag}') = '1'"));
        }
        return string.Join(";\n", result.Where(r => r.Trim().Length > 0));
    }

    /// <summary>
    /// UPDATE a SET a.x = ... FROM t a JOIN u b ON c [WHERE w] -> UPDATE t a SET x = ... FROM u b WHERE c AND w;
    /// DELETE a [OUTPUT deleted.x] FROM t a JOIN u b ON c [WHERE w] -> DELETE FROM t a USING u b WHERE c AND w [RETURNING a.x];
    /// more INNER JOINs join the list: JOIN u b ON c JOIN v d ON e -> u b, v d WHERE c AND e.
    /// </summary>
    static string JoinedWrites(string s)
    {
        const string From = @"\s+FROM\s+(?<t>[\w"".]+)\s+(?:AS\s+)?\k<a>\s+(?:INNER\s+)?JOIN\s+(?<u>[\w"".]+\s+(?:AS\s+)?\w+)\s+ON\s+(?<c>.*?)(?:\s+WHERE\s+(?<w>.*?))?\s*(?=;|$)";
        string Rest(Match m)
        {
            // further INNER JOINs (KundenService.DeleteRabattverein) join the USING/FROM list, their conditions the WHERE
            var j = Regex.Split(m.Groups["c"].Value, @"\s+(?:INNER\s+)?JOIN\s+([\w"".]+\s+(?:AS\s+)?\w+)\s+ON\s+", I);
            var tables = new List<string> { m.Groups["u"].Value };
            var conds = new List<string> { $"({j[0]})" };
            for (int i = 1; i + 1 < j.Length; i += 2) { tables.Add(j[i]); conds.Add($"({j[i + 1]})"); }
            return $"{string.Join(", ", tables)} WHERE {string.Join(" AND ", conds)}" + (m.Groups["w"].Success ? $" AND ({m.Groups["w"].Value})" : "");
        }
        s = Regex.Replace(s, @"\bUPDATE\s+(?<a>\w+)\s+SET\s+(?<s>.*?)" + From, m =>
        {
            var sets = SplitTop(m.Groups["s"].Value).Select(x => Regex.Replace(x, $@"^\s*{m.Groups["a"].Value}\.", " ", I));
            return $"UPDATE {m.Groups["t"].Value} {m.Groups["a"].Value} SET {string.Join(",", sets)} FROM {Rest(m)}";
        }, I | RegexOptions.Singleline);
        return Regex.Replace(s, @"\bDELETE\s+(?<a>\w+)(\s+OUTPUT\s+deleted\.(?<o>\w+))?" + From, m =>
            $"DELETE FROM {m.Groups["t"].Value} {m.Groups["a"].Value} USING {Rest(m)}" + (m.Groups["o"].Success ? $" RETURNING {m.Groups["a"].Value}.{m.Groups["o"].Value}" : ""),
            I | RegexOptions.Singleline);
    }

    /// <summary>INSERT ... OUTPUT INSERTED.a, INSERTED.b VALUES/SELECT ... -> INSERT ... VALUES/SELECT ... RETURNING a, b.</summary>
    static string Output(string s)
    {
        var output = new Regex(@"\bOUTPUT\s+(INSERTED\.[\w""]+(\s*,\s*INSERTED\.[\w""]+)*)\s*", I);
        for (Match m = output.Match(s); m.Success; m = output.Match(s))
        {
            int end = QueryEnd(s, m.Index + m.Length);
            string cols = Regex.Replace(m.Groups[1].Value, @"INSERTED\.", "", I);
            s = s[..m.Index] + s[(m.Index + m.Length)..end].TrimEnd() + " RETURNING " + cols + s[end..];
        }
        return s;
    }

    /// <summary>
    /// CREATE PROCEDURE name @p type [= default], ... AS [BEGIN] one SELECT [END] -> a view of the SELECT's row type
    /// (name__zeilen, the parameters as typed NULLs) and a SQL function returning SETOF that row type, which the
    /// EXEC rule calls; a procedure whose body is not one SELECT (it writes) becomes a function returning void.
    /// CREATE FUNCTION name(@p type, ...) RETURNS type AS BEGIN RETURN expr END -> a SQL function; RETURNS TABLE AS
    /// RETURN (SELECT ...) (an inline table-valued function) -> like a procedure's one SELECT.
    /// Parameters become $1, $2, ... in the body.
    /// </summary>
    static string CreateRoutine(string s)
    {
        var m = Regex.Match(s, @"^\s*CREATE\s+(PROC|PROCEDURE|FUNCTION)\s+([\w""]+)\s*(.*?)\s*(\bRETURNS\s+(.+?)\s+)?\bAS\s+(BEGIN\b)?(.*?)\s*;?\s*$",
            I | RegexOptions.Singleline);
        if (!m.Success) return s;
        string name = m.Groups[2].Value, body = m.Groups[7].Value.Trim();
        if (m.Groups[6].Success) body = Regex.Replace(body, @"\bEND$", "", I).Trim().TrimEnd(';');
        string list = m.Groups[3].Value.Trim();
        if (list.StartsWith('(') && list.EndsWith(')')) list = list[1..^1];
        var ps = list.Length == 0 ? [] : SplitTop(list).Select(p => Regex.Match(p.Trim(), @"^@(\w+)\s+(.+?)(\s*=\s*(.+))?$", I | RegexOptions.Singleline)).ToList();
        string Args() => string.Join(", ", ps.Select(p => $"{p.Groups[1].Value} {Type(p.Groups[2].Value, ddl: true)}"
            + (p.Groups[4].Success ? " DEFAULT " + p.Groups[4].Value : "")));
        string Body(Func<int, string> value)
        {
            string b = body;
            for (int i = 0; i < ps.Count; i++) b = Regex.Replace(b, $@"@{ps[i].Groups[1].Value}\b", _ => value(i), I);
            return b;
        }
        bool table = m.Groups[5].Value.Trim().Equals("TABLE", StringComparison.OrdinalIgnoreCase);
        if (table) body = Regex.Replace(body, @"^RETURN\s*\((.*)\)$", "$1", I | RegexOptions.Singleline).Trim();
        if (m.Groups[1].Value.Equals("FUNCTION", StringComparison.OrdinalIgnoreCase) && !table)
            return $"CREATE FUNCTION {name}({Args()}) RETURNS {Type(m.Groups[5].Value, ddl: true)} LANGUAGE sql AS $$ SELECT {Regex.Replace(Body(i => $"${i + 1}"), @"^RETURN\s+", "", I)} $$";
        if (!Regex.IsMatch(body, @"^(SELECT|WITH)\b", I))
            return $"CREATE FUNCTION {name}({Args()}) RETURNS void LANGUAGE sql AS $$ {Body(i => $"${i + 1}")} $$";
        string rows = name.Trim('"') + "__zeilen";
        return $"CREATE VIEW {rows} AS {Body(i => $"CAST(NULL AS {Type(ps[i].Groups[2].Value, ddl: true)})")};\n"
            + $"CREATE FUNCTION {name}({Args()}) RETURNS SETOF {rows} LANGUAGE sql AS $$ {Body(i => $"${i + 1}")} $$";
    }

    /// <summary>DECLARE @v type SET @v = number (a constant of the batch) -> the number in place of @v.</summary>
    static string Declare(string s)
    {
        var m = Regex.Match(s, @"\bDECLARE\s+@(\w+)\s+\w+\s+SET\s+@\1\s*=\s*(-?\d+)\s*;?", I);
        return m.Success ? Regex.Replace(s[..m.Index] + s[(m.Index + m.Length)..], $@"@{m.Groups[1].Value}\b", m.Groups[2].Value, I) : s;
    }

    /// <summary>UPDATE ...; IF @@ROWCOUNT=0 [AND cond] INSERT t(cols) VALUES(vals) -> WITH u AS (UPDATE ... RETURNING 1)
    /// INSERT INTO t(cols) SELECT vals WHERE NOT EXISTS(SELECT 1 FROM u) [AND cond].</summary>
    static string RowcountInsert(string s)
    {
        var m = Regex.Match(s, @"^\s*(UPDATE\b[^;]*?)\s*;\s*IF\s+@@ROWCOUNT\s*=\s*0\s*(AND\s+(.*?))?\s*INSERT\s+(INTO\s+)?([\w""]+\s*\([^()]*\))\s*VALUES\s*\((.*)\)\s*;?\s*$",
            I | RegexOptions.Singleline);
        return m.Success
            ? $"WITH tsql_update AS ({m.Groups[1].Value} RETURNING 1) INSERT INTO {m.Groups[5].Value} SELECT {m.Groups[6].Value} WHERE NOT EXISTS(SELECT 1 FROM tsql_update)"
                + (m.Groups[2].Success ? " AND " + m.Groups[3].Value : "")
            : s;
    }

    /// <summary>IF NOT EXISTS(query) INSERT t(cols) VALUES(vals) -> INSERT INTO t(cols) SELECT vals WHERE NOT EXISTS(query).</summary>
    static string IfNotExistsInsert(string s)
    {
        var m = Regex.Match(s, @"\bIF\s+NOT\s+EXISTS\s*\(", I);
        if (!m.Success) return s;
        int close = Close(s, m.Index + m.Length - 1);
        var insert = Regex.Match(s[(close + 1)..], @"^\s*INSERT\s+(INTO\s+)?([\w""]+\s*\([^()]*\))\s*VALUES\s*\(", I);
        if (close < 0 || !insert.Success) return s;
        int open = close + insert.Length, end = Close(s, open);
        return s[..m.Index] + $"INSERT INTO {insert.Groups[2].Value} SELECT {s[(open + 1)..end]} WHERE {s[(m.Index + 3)..(close + 1)].TrimStart()}" + s[(end + 1)..];
    }

    /// <summary>#name (a SQL Server temporary table) -> "#name"; CREATE TABLE #name -> CREATE TEMP TABLE.</summary>
    static string TempTables(string s)
    {
        s = Regex.Replace(s, @"(?<![\w""#])#(\w+)", m => "\"#" + m.Groups[1].Value.ToLowerInvariant() + "\"");
        return Regex.Replace(s, @"\bCREATE\s+TABLE\s+(?=""#)", "CREATE TEMP TABLE ", I);
    }

    // --- DDL and types ----------------------------------------------------------------------

    static readonly (string TSql, string Pg)[] Types =
    [
        (@"n?(var)?char\s*\(\s*(\d+|max)\s*\)|n?text|sysname", "citext"),
        (@"n?(var)?char\s*\(\s*max\s*\)|n?text", "text"),
        (@"n?varchar", "varchar"),
        (@"nchar", "char"),
        (@"bit", "boolean"),
        (@"(small)?datetime2?(\s*\(\s*\d+\s*\))?", "timestamp"),
        (@"money", "numeric(19,4)"),
        (@"smallmoney", "numeric(10,4)"),
        (@"uniqueidentifier", "uuid"),
        (@"varbinary\s*\(\s*(max|\d+)\s*\)|varbinary|image", "bytea"),
        (@"tinyint", "smallint"),
        (@"float(\s*\(\s*\d+\s*\))?", "double precision"),
        (@"decimal", "numeric"),
    ];

    /// <summary>Maps a T-SQL type name (with its size) to PostgreSQL; other text stays as it is.
    /// Text columns (ddl) become citext, to compare case-insensitively as SQL Server does.</summary>
    public static string Type(string t, bool ddl = false)
    {
        t = t.Trim();
        foreach (var (tsql, pg) in Types)
        {
            if (pg == "citext" && !ddl) continue;
            var m = Regex.Match(t, $@"^({tsql})(?![\w(])", I);
            if (m.Success) return pg + t[m.Length..];
        }
        return t;
    }

    /// <summary>CREATE TABLE: column types mapped, IDENTITY through a sequence, CLUSTERED and ON [PRIMARY] dropped.</summary>
    static string CreateTable(string s)
    {
        var create = new Regex(@"\bCREATE\s+TABLE\s+([\w"".#]+)\s*\(", I);
        int from = 0;
        for (Match m = create.Match(s, from); m.Success; m = create.Match(s, from))
        {
            string table = m.Groups[1].Value, schema = table.Contains('.') ? table[..(table.LastIndexOf('.') + 1)] : "";
            string tableName = table[schema.Length..].Trim('"').ToLowerInvariant();
            int open = m.Index + m.Length - 1, close = Close(s, open);
            if (close < 0) break;
            var before = new StringBuilder();
            var after = new StringBuilder();
            var cols = SplitTop(s[(open + 1)..close]).Select(def =>
            {
                var c = Regex.Match(def, @"^\s*(""[^""]+""|\w+)\s+(.*)$", I | RegexOptions.Singleline);
                if (!c.Success || Regex.IsMatch(c.Groups[1].Value, @"^(CONSTRAINT|PRIMARY|UNIQUE|FOREIGN|CHECK|INDEX)$", I))
                    return Regex.Replace(def, @"\b(NON)?CLUSTERED\b", "", I);
                string col = c.Groups[1].Value, rest = c.Groups[2].Value;
                var typeEnd = Regex.Match(rest, @"^""?\w+""?(\s*\([^()]*\))?", I);
                string type = Type(typeEnd.Value.Replace("\"", ""), ddl: true);
                rest = rest[typeEnd.Length..];
                var ident = Regex.Match(rest, @"\bIDENTITY\s*(\(\s*(-?\d+)\s*,\s*(-?\d+)\s*\))?", I);
                if (ident.Success)
                {
                    string seq = $"{schema}\"{tableName}_{col.Trim('"').ToLowerInvariant()}_seq\"";
                    before.Append($"CREATE SEQUENCE {seq}" + (ident.Groups[1].Success ? $" START {ident.Groups[2].Value} INCREMENT {ident.Groups[3].Value}" : "") + ";\n");
                    after.Append($";\nALTER SEQUENCE {seq} OWNED BY {table}.{col.ToLowerInvariant()}");
                    rest = rest[..ident.Index] + $"DEFAULT nextval('{seq}')" + rest[(ident.Index + ident.Length)..];
                }
                return $"\n  {col} {type}{Regex.Replace(rest, @"\b(NON)?CLUSTERED\b", "", I)}";
            }).ToList();
            string rebuilt = before + s[m.Index..(open + 1)] + string.Join(",", cols) + "\n)";
            var tail = Regex.Match(s[(close + 1)..], @"^\s*ON\s+(""primary""|PRIMARY)", I);
            int next = close + 1 + (tail.Success ? tail.Length : 0);
            s = s[..m.Index] + rebuilt + after + s[next..];
            from = m.Index + rebuilt.Length + after.Length;
        }
        return s;
    }
}
