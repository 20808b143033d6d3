namespace Alnolin.Agenta.Shared;

/// <summary>An agency number of the broker at a company; ID 0 is a new one, DateTime.MinValue in Von/Bis means no date.</summary>
public class AgenturnummerDto
{
    public decimal ID { get; set; }
    public string Nummer { get; set; } = "";
    public bool Hauptnummer { get; set; }
    public string? Bemerkung { get; set; }
    public DateTime Von { get; set; }
    public DateTime Bis { get; set; }
}
