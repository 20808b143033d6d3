namespace Alnolin.Fib4.Shared;

/// <summary>A consultation topic (BilanzThemen) of a balance-sheet section (Bilanzen); Sparte is the line of business it covers.</summary>
public class GPThemaDto(decimal id, string bezeichnung, decimal bilanzen, string bilanz, string abkuerzung, int? sparte)
{
    public decimal ID { get; set; } = id;
    public string Bezeichnung { get; set; } = bezeichnung;
    public decimal Bilanzen { get; set; } = bilanzen;
    public string Bilanz { get; set; } = bilanz;
    public string Abkuerzung { get; set; } = abkuerzung;
    public int? Sparte { get; set; } = sparte;
}
