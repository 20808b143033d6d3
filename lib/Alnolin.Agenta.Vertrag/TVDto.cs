/*
 * Adds one contract kind's fields to VertragsDto as plain data.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class TVDto : VertragsDto
{
    public decimal? AussenversicherungEuropa { get; set; }
    public decimal? AussenversicherungWelt { get; set; }
    public string? Bedingungswerk { get; set; }
    public decimal? BuerotechnikSB { get; set; }
    public decimal? BuerotechnikVS { get; set; }
    public decimal? ElektronikSB { get; set; }
    public decimal? ElektronikVS { get; set; }
    public decimal? MedizintechnikSB { get; set; }
    public decimal? MedizintechnikVS { get; set; }
    public int? PhotovoltaikanlageBaujahr { get; set; }
    public decimal? PhotovoltaikanlageLeistung { get; set; }
    public decimal? PhotovoltaikanlageVS { get; set; }
    /// <summary>
    /// Starts as an empty list, so a fresh instance can be enumerated or filled without a null
    /// check.
    /// </summary>
    public List<int> Risikoorte { get; set; } = [];
    public int TVID { get; set; }
    /// <summary>
    /// UpdateGarantie is a plain bool here, false when unset, while VHDto declares it nullable.
    /// </summary>
    public bool UpdateGarantie { get; set; }
}
