namespace Alnolin.Shared;

/// <summary>A role of a user, in one client (M) or in all (M null).</summary>
public class Rolle
{
    public enum Typen
    {
        Mandant,
        Mandanten,
        GeschaeftsLeitung,
        BuchfuehrungsKraft,
        ProvisionsRecht,
        MitarbeiterVerwaltung,
        KarriereVerwaltung,
    }

    public Typen T { get; set; }
    public decimal? M { get; set; }
}
