using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>An absence of an employee, from Beginn to Ende.</summary>
public class FehlzeitenDto : DetailDto
{
    public DateTime Beginn { get; set; }
    public DateTime Ende { get; set; }
    public decimal? Zeit { get; set; }
    public string? Art { get; set; }
}
