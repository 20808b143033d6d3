using System.Data;
using System.Text;
using BJ.DB;

namespace Alnolin.Agenta.Vertragssuche;

/// <summary>
/// A search statement: a base SELECT with a WHERE clause, to which each filled search field adds
/// one AND condition; every value is sent as a parameter. Empty fields add nothing.
/// </summary>
public class Query
{
    /// <summary>How addString compares: Exakt is equality, Infix finds the text anywhere (LIKE %text%).</summary>
    public enum Match
    {
        Exakt,
        Infix,
    }

    readonly StringBuilder sql;
    readonly List<object?> parameter = [];

    /// <param name="sql">The base statement; it must end in a WHERE clause.</param>
    public Query(string sql) => this.sql = new StringBuilder(sql);

    string Param(object? value)
    {
        string name = "@q" + (parameter.Count / 2);
        parameter.Add(name);
        parameter.Add(value);
        return name;
    }

    static string[] Teile(string text) => text.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>A list of values separated by commas or semicolons: the column equals one of them.</summary>
    public void addNummern(string spalte, string? werte)
    {
        if (string.IsNullOrWhiteSpace(werte)) return;
        sql.Append($" AND [{spalte}] IN ({string.Join(",", Teile(werte).Select(w => Param(w)))})");
    }

    /// <summary>Like addNummern; with wildcards, a value holding * or ? matches by pattern (* any text, ? one character).</summary>
    public void addMenge(string spalte, string? werte, bool wildcards)
    {
        if (string.IsNullOrWhiteSpace(werte)) return;
        var oder = Teile(werte).Select(w => wildcards && w.IndexOfAny(['*', '?']) >= 0
            ? $"[{spalte}] LIKE {Param(w.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]").Replace('*', '%').Replace('?', '_'))}"
            : $"[{spalte}] = {Param(w)}").ToList();
        if (oder.Count > 0) sql.Append($" AND ({string.Join(" OR ", oder)})");
    }

    /// <summary>
    /// A range "von-bis" (either end may be left out: "von-", "-bis"), or a single value. Dates are
    /// read as dd.MM.yyyy, otherwise numbers with a decimal comma.
    /// </summary>
    public void addBereich(string spalte, string? bereich)
    {
        if (string.IsNullOrWhiteSpace(bereich)) return;
        int pos = bereich.IndexOf('-', 1);
        string von = pos < 0 ? bereich.Trim() : bereich[..pos].Trim();
        string bis = pos < 0 ? von : bereich[(pos + 1)..].Trim();
        if (von.Length > 0) sql.Append($" AND [{spalte}] >= {Param(Wert(von))}");
        if (bis.Length > 0) sql.Append($" AND [{spalte}] {(pos < 0 && IstDatum(bis) ? "<" : "<=")} {Param(pos < 0 && IstDatum(bis) ? ((DateTime)Wert(bis)).AddDays(1) : Wert(bis))}");
    }

    static readonly System.Globalization.CultureInfo De = System.Globalization.CultureInfo.GetCultureInfo("de-DE");

    static bool IstDatum(string text) => DateTime.TryParseExact(text, ["dd.MM.yyyy", "d.M.yyyy"], De, System.Globalization.DateTimeStyles.None, out _);

    static object Wert(string text)
    {
        if (DateTime.TryParseExact(text, ["dd.MM.yyyy", "d.M.yyyy"], De, System.Globalization.DateTimeStyles.None, out var d)) return d;
        if (decimal.TryParse(text, System.Globalization.NumberStyles.Number, De, out var z)) return z;
        throw new FormatException($"Ungültiger Bereich: {text}");
    }

    /// <summary>A text condition; Exakt compares for equality, Infix finds the text anywhere.</summary>
    public void addString(string spalte, string? text, Match art)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        sql.Append(art == Match.Infix
            ? $" AND [{spalte}] LIKE {Param("%" + text.Trim().Trim('%') + "%")}"
            : $" AND [{spalte}] = {Param(text.Trim())}");
    }

    /// <summary>Runs the statement with its parameters.</summary>
    public DataTable Execute(IDbConnection connection) => connection.Fill(sql.ToString(), parameter.ToArray());
}
