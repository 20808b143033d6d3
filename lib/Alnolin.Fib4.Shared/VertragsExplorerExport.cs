using System.Globalization;
using System.Text;

namespace Alnolin.Fib4.Shared;

/// <summary>Writes the results of a contract search as a semicolon-separated file (UTF-8, de-DE), as spreadsheet programs open it.</summary>
public static class VertragsExplorerExport
{
    static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>One row per result: the fixed columns, then each extra column taken from the result's Exportwerte (empty when missing).</summary>
    public static ExplorerExportdatei Erstellen(ExplorerExportauftrag auftrag, List<string> spalten)
    {
        var sb = new StringBuilder();
        string[] kopf = ["Vertrag", "Policenummer", "Kunde", "Name", "Vorname", "Sparte", "Produkt", "Gesellschaft", "Status", "Beginn", "Ende", "Zahlweise", "Beitrag"];
        sb.AppendLine(string.Join(";", kopf.Concat(spalten).Select(Feld)));
        foreach (var e in auftrag.Ergebnisse)
        {
            string?[] werte = [e.VertragsId.ToString(CultureInfo.InvariantCulture), e.VSNr, e.Kunde, e.Name, e.Vorname, e.Sparte, e.Produkt, e.Gesellschaft, e.Status,
                e.Beginn.ToString("dd.MM.yyyy", De), e.Ende.ToString("dd.MM.yyyy", De), e.ZW, e.Beitrag.ToString(De)];
            var extra = spalten.Select(s => e.Exportwerte.TryGetValue(s, out var w) ? w.Text : null);
            sb.AppendLine(string.Join(";", werte.Concat(extra).Select(Feld)));
        }
        return new ExplorerExportdatei
        {
            Dateiname = $"Vertraege_{DateTime.Now:yyyyMMdd_HHmm}.csv",
            Inhaltstyp = "text/csv",
            Inhalt = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(sb.ToString())).ToArray(),
        };
    }

    /// <summary>A field in quotes when it holds a separator, a quote or a line break.</summary>
    static string Feld(string? text)
    {
        text ??= "";
        return text.IndexOfAny([';', '"', '\r', '\n']) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
    }
}
