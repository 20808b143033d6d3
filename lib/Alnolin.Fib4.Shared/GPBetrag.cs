namespace Alnolin.Fib4.Shared;

/// <summary>A named amount; Feld is its print field.</summary>
public class GPBetrag
{
    public string Feld { get; set; } = "";
    public string Name { get; set; } = "";
    public decimal Wert { get; set; }
}
