using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>A recruiter of an employee and the share (Prozent) the recruiter gets.</summary>
public class ZufuehrerDto : DetailDto
{
    public DateTime Beginn { get; set; }
    public DateTime Ende { get; set; }
    public decimal Prozent { get; set; }
    public decimal Fuehrungskraft { get; set; }
    public decimal Zufuehrer { get; set; }
}
