/*
 * Adds one contract kind's fields to VertragsDto as settable data properties without logic. TRAID
 * is the only one that is not nullable and reads zero when unset.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class TRADto : VertragsDto
{
    public string? AusAnschrift { get; set; }
    public decimal? AusVS { get; set; }
    /// <summary>
    /// FrachtAnzahl12, FrachtAnzahl35, FrachtAnzahl75 and FrachtAnzahlUe12 are four independent
    /// counts, and each stays null until set.
    /// </summary>
    public int? FrachtAnzahl12 { get; set; }
    public int? FrachtAnzahl35 { get; set; }
    public int? FrachtAnzahl75 { get; set; }
    public int? FrachtAnzahlUe12 { get; set; }
    public int? FrachtHaftungshoehe { get; set; }
    public int? ReisegepPersonen { get; set; }
    public decimal? ReisegepVS { get; set; }
    public int TRAID { get; set; }
    public int? VersUmfang { get; set; }
    public int? WarentransportPolice { get; set; }
    public decimal? WarentransportUmsatz { get; set; }
    public decimal? WarentransportVS { get; set; }
    public int? WerkversFahrzeuge { get; set; }
    public decimal? WerkversUmsatz { get; set; }
    public decimal? WerkversVS { get; set; }
    public decimal? WerkversVSFahrzeuge { get; set; }
}
