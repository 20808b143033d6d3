/*
 * Groups a person's six provision goals with their priorities, payout plan, remark and a
 * health-insurance contribution.
 */
namespace Alnolin.Agenta.Kunde;

/// <summary>The provision goals of a person.</summary>
public class VersorgungszieleDto
{
    public decimal ID { get; set; }
    public string? Bemerkung { get; set; }
    public decimal KVBeitrag { get; set; }
    /// <summary>
    /// Every nested object starts as a new instance, so a fresh DTO has no null goals and all
    /// amounts read 0.
    /// </summary>
    public VersorgungszielPrios Prios { get; set; } = new();
    public Versorgungsziel Krankheit { get; set; } = new();
    public Versorgungsziel Berufsunfaehigkeit { get; set; } = new();
    public Versorgungsziel Unfall { get; set; } = new();
    public Versorgungsziel Hinterbliebene { get; set; } = new();
    public Versorgungsziel Pflegefall { get; set; } = new();
    public Versorgungsziel Ruhestand { get; set; } = new();
    public VersorgungszielAuszahlung Auszahlung { get; set; } = new();
}
