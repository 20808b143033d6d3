/*
 * Holds a person's wishes: five priorities, planned costs with a year, and one further wish with
 * capital and year.
 */
namespace Alnolin.Agenta.Kunde;

/// <summary>The wishes of a person: priorities and planned costs.</summary>
public class WuenscheDto
{
    public decimal ID { get; set; }
    public int Person { get; set; }
    /// <summary>
    /// KundenPlanung.WuenscheErfasst treats wishes as entered once any of these numbers is non-zero
    /// or SonstArt has text.
    /// </summary>
    public int PrioImmo { get; set; }
    public int PrioAuszahlung { get; set; }
    public int PrioNachfolge { get; set; }
    public int PrioAusbildung { get; set; }
    public int PrioSelbstaendigkeit { get; set; }
    public decimal Kosten { get; set; }
    public int KostenJahr { get; set; }
    public string? SonstArt { get; set; }
    public decimal SonstKapital { get; set; }
    public int SonstJahr { get; set; }
}
