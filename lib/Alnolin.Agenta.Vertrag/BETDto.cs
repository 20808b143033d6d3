/*
 * Extends VertragsDto with five fields. Rentenauszahlung is the only non-nullable one, so it reads
 * 0 until it is set.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class BETDto : VertragsDto
{
    public int? Fristigkeit { get; set; }
    public decimal Rentenauszahlung { get; set; }
    public string? SonstVerw { get; set; }
    public bool? Steuerfrei { get; set; }
    public string? Verwendungszweck { get; set; }
}
