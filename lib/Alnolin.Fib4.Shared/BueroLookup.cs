namespace Alnolin.Fib4.Shared;

/// <summary>An office in a selection list.</summary>
public class BueroLookup
{
    public decimal ID { get; set; }
    public string? Nummer { get; set; }
    public string? Bezeichnung { get; set; }

    /// <summary>A sample office.</summary>
    public static BueroLookup Fake => new() { ID = 1, Nummer = "1", Bezeichnung = "Büro Neubrandenburg" };
}
