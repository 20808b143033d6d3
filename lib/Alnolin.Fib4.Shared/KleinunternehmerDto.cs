using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>Since when an employee is (or is no longer) a small business.</summary>
public class KleinunternehmerDto : DetailDto
{
    public DateTime Seit { get; set; }
    public bool IstKleinunternehmer { get; set; }
}
