using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>An employee's membership in a client, from Eintritt to Austritt.</summary>
public class MitarbeiterMandantenDto : DetailDto
{
    public decimal Mandant { get; set; }
    public string? MandantName { get; set; }
    public DateTime Eintritt { get; set; }
    public DateTime Austritt { get; set; }
    public bool Abrechnen { get; set; }
    public string? Austrittsgrund { get; set; }
}
