using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>An employee's office, from Beginn to Ende.</summary>
public class BueroDetDto : DetailDto
{
    public decimal Buero { get; set; }
    public DateTime Beginn { get; set; }
    public DateTime Ende { get; set; }
}
