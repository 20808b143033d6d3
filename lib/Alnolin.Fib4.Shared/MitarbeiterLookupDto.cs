namespace Alnolin.Fib4.Shared;

/// <summary>An active employee in a selection list, with the client of the membership.</summary>
public class MitarbeiterLookupDto
{
    public decimal Id { get; set; }
    public string? Nummer { get; set; }
    public string? Name { get; set; }
    public string? Vorname { get; set; }
    public decimal Mandant { get; set; }
    public static MitarbeiterLookupDto Fake => new() { Id = 1, Nummer = "1001", Name = "Muster", Vorname = "Max", Mandant = 1 };
}
