using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>An employee's registration with an authority (Behoerde, a person).</summary>
public class RegisterDto : DetailDto
{
    public decimal Mitarbeiter { get; set; }
    public DateTime Von { get; set; }
    public DateTime Bis { get; set; }
    public decimal Behoerde { get; set; }
    public string? Name { get; set; }
    public string? Paragraph { get; set; }
    public byte Typ { get; set; }
    public string? Nummer { get; set; }

    /// <summary>A sample registration authority.</summary>
    public static RegisterDto Fake => new() { ID = 933202, Name = "Industrie- und Handelskammer Berlin" };
}
