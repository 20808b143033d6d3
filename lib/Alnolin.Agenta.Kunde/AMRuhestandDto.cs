/*
 * Holds a person's retirement investment attitude: a priority and a mentality from enums, a
 * risk-class number, a remark and one integer per region or theme.
 */
namespace Alnolin.Agenta.Kunde;

/// <summary>Retirement investment attitude of a person with its regional shares.</summary>
public class AMRuhestandDto
{
    public decimal ID { get; set; }
    public int Person { get; set; }
    /// <summary>
    /// An unset Prioritaet or Anlagementalitaet holds 0, which is Keine in both enums.
    /// </summary>
    public Prios Prioritaet { get; set; }
    public Anlagementalitaeten Anlagementalitaet { get; set; }
    public int Risikoklassen { get; set; }
    public string? Bemerkung { get; set; }
    public int Weltweit { get; set; }
    public int Europa { get; set; }
    public int Asien { get; set; }
    public int Nordamerika { get; set; }
    public int Nachhaltig { get; set; }
    public int Deutschland { get; set; }
    public int EmergingMarkets { get; set; }
}
