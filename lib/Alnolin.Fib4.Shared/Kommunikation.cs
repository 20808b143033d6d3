using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>A phone number, e-mail address or the like (Art says which).</summary>
public class Kommunikation : DetailDto
{
    public string? Art { get; set; }
    public string? Nummer { get; set; }
}
