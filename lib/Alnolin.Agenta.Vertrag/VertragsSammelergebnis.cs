/*
 * Pairs a count with a message text. The constructor sets both, and both stay writable afterwards.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class VertragsSammelergebnis
{
    public VertragsSammelergebnis(int anzahl, string meldung)
    {
        Anzahl = anzahl;
        Meldung = meldung;
    }

    /// <summary>The number of contracts changed.</summary>
    public int Anzahl { get; set; }
    public string Meldung { get; set; }
}
