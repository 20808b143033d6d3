/*
 * Extends VertragsDto with the same amounts, rates and dates as BSDDto, every one of them
 * nullable. The one difference is Disagio, which BSDDto declares as non-nullable.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class FIZDto : VertragsDto
{
    public DateTime? Auszahlung { get; set; }
    public decimal? Auszahlungssumme { get; set; }
    /// <summary>
    /// Nullable here, so copying into BSDDto.Disagio needs a rule for null, because that field
    /// cannot hold it.
    /// </summary>
    public decimal? Disagio { get; set; }
    public string? DisagioTyp { get; set; }
    public decimal? KostenKonto { get; set; }
    public decimal? KostenKontoSonstige { get; set; }
    public decimal? KreditSumme { get; set; }
    public decimal? Nominal { get; set; }
    public decimal? RatenPa { get; set; }
    public decimal? Restschuld { get; set; }
    public DateTime? TilgBeginn { get; set; }
    public DateTime? TilgPauseBis { get; set; }
    public DateTime? TilgPauseVon { get; set; }
    public decimal? TilgSatz { get; set; }
    public string? TilgVerrechnung { get; set; }
    public string? Verwendung { get; set; }
    public bool? ZinsFest { get; set; }
    public int? ZinsFestZeit { get; set; }
    public decimal? Zinssatz { get; set; }
    public DateTime? Zum { get; set; }
}
