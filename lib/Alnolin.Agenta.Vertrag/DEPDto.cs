/*
 * Extends VertragsDto with a list of DepPosition entries, optional amounts and dates, and a
 * Zahlweisen value.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class DEPDto : VertragsDto
{
    public decimal? Ausgabeaufschlag { get; set; }
    public DateTime? Auszahlungsplan_LiquiBis { get; set; }
    public DateTime? Auszahlungsplan_LiquiVon { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<DepPosition> DepPositionen { get; set; } = [];
    public int? Fristigkeit { get; set; }
    public decimal? Lfd_Beitrag { get; set; }
    /// <summary>
    /// Non-nullable, so an unset payment mode reads as Zahlweisen.UNDEFINED, which is 0.
    /// </summary>
    public Zahlweisen Lfd_Zahlweise { get; set; }
    public decimal? Rendite { get; set; }
    public string? SonstVerw { get; set; }
    public decimal? VN2 { get; set; }
    public string? Verwendungszweck { get; set; }
}
