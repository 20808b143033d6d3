/*
 * Holds one career level of an employee within a career plan, valid from Beginn to Ende. It
 * carries optional percentages, a cancellation factor, an optional client and the Teilen flag.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>A career level of an employee, from Beginn to Ende.</summary>
public class StufenDto : DetailDto
{
    public decimal KarriereplanID { get; set; }
    public DateTime Beginn { get; set; }
    public DateTime Ende { get; set; }
    public decimal? Prozent { get; set; }
    public bool Teilen { get; set; }
    public string? Bezeichnung { get; set; }
    public decimal? Mandant { get; set; }
    public decimal? SPProzent { get; set; }
    public decimal? Stornofaktor { get; set; }
}
