using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>A direct superior of an employee, from Beginn to Ende.</summary>
public class VorgesetztenDto : DetailDto
{
    public DateTime Beginn { get; set; }
    public DateTime Ende { get; set; }
    public decimal Vorgesetzter { get; set; }
}
