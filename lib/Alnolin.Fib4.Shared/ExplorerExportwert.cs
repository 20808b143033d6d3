using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

public class ExplorerExportwert
{
    public ExplorerExportwert(string? Text, decimal? Zahl = null, DateTime? Datum = null)
    {
        this.Text = Text;
        this.Zahl = Zahl;
        this.Datum = Datum;
    }

    /// <summary>The value as shown (de-DE); null for an empty cell.</summary>
    public string? Text { get; set; }
    public decimal? Zahl { get; set; }
    public DateTime? Datum { get; set; }
}
