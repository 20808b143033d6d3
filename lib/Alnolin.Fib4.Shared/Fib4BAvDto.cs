using Alnolin.Agenta.Kunde;

namespace Alnolin.Fib4.Shared;

/// <summary>Company pension details of a company.</summary>
public class Fib4BAvDto : BAvDto
{
    public int? Finanzierung { get; set; }
    /// <summary>Bit set of the ways of implementation.</summary>
    public int? Durchfuehrungswege { get; set; }
    public decimal? AktuelleDurchdringung { get; set; }
}
