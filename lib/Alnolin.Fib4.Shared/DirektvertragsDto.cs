/*
 * Holds data only: the dates and the decimal Gesellschaft reference are non-nullable, while
 * Spartengruppe, Nummer and Bemerkung may be null.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>An employee's direct contract with a company.</summary>
public class DirektvertragsDto : DetailDto
{
    public DateTime Beginn { get; set; }
    public DateTime Ende { get; set; }
    public decimal Gesellschaft { get; set; }
    public string? Spartengruppe { get; set; }
    public bool SP { get; set; }
    public string? Nummer { get; set; }
    public string? Bemerkung { get; set; }
}
