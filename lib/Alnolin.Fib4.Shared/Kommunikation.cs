using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>A means of communication of a person (phone, mail, ...).</summary>
public class Kommunikation : DetailDto
{
    public string? Art { get; set; }
    public string? Nummer { get; set; }
    public string? Bemerkung { get; set; }
    public bool Haupteintrag { get; set; }
    public bool HasNewsletter { get; set; }
    public bool HasVertraulich { get; set; }
}
