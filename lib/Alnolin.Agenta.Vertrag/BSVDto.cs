/*
 * Extends VertragsDto with optional amounts, rates, dates and flags. Every field is nullable, so
 * null marks a value that was never supplied.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class BSVDto : VertragsDto
{
    public decimal? AktWert { get; set; }
    public DateTime? AktWertper { get; set; }
    public bool? Baupraemie { get; set; }
    public decimal? Darlehnzins { get; set; }
    public int? Fristigkeit { get; set; }
    public decimal? KostenAbschl { get; set; }
    public decimal? KostenKonto { get; set; }
    public decimal? KostenSonst { get; set; }
    public decimal? MinSparLeistung { get; set; }
    public decimal? SparZiel { get; set; }
    /// <summary>
    /// Holds one of three states: true, false, or null when unknown.
    /// </summary>
    public bool? VWL { get; set; }
    public string? Verwendungszweck { get; set; }
    public decimal? Zinssatz { get; set; }
    public DateTime? Zuteilung { get; set; }
}
