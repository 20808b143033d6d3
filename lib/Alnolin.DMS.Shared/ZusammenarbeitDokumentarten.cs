namespace Alnolin.DMS.Shared;

/// <summary>The document types that document the cooperation with a customer, with their names.</summary>
public static class ZusammenarbeitDokumentarten
{
    public static readonly IReadOnlyDictionary<long, string> Namen =
        Enum.GetValues<Dokumenttyp>().ToDictionary(t => (long)t, t => t.ToString().Replace('_', ' '));

    /// <summary>True when a document of type dokumenttyp may stand for the cooperation type zusammenarbeit.</summary>
    public static bool Matches(long dokumenttyp, long zusammenarbeit) =>
        Namen.ContainsKey(zusammenarbeit) && dokumenttyp == zusammenarbeit;
}
