/*
 * Extends VertragsDto with optional pension amounts, rates, counts and dates. Every member is
 * nullable, so null stands for a value that is not known.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class GRVDto : VertragsDto
{
    public int? Art { get; set; }
    public DateTime? DatumBis { get; set; }
    /// <summary>
    /// DatumVon is a string while DatumBis is a DateTime?, so comparing the two means parsing
    /// DatumVon first.
    /// </summary>
    public string? DatumVon { get; set; }
    public string? EMBUWartezeiterfuellt { get; set; }
    public int? EUBUWartezeit { get; set; }
    /// <summary>
    /// EinzahlungBis (DateTime?) and EinzahlungenBis (string?) are separate properties, and setting
    /// one leaves the other untouched.
    /// </summary>
    public DateTime? EinzahlungBis { get; set; }
    public string? EinzahlungenBis { get; set; }
    public decimal? Entgeltpunkte { get; set; }
    public decimal? GrosseWitwenrente { get; set; }
    public decimal? HalbeErwerbsminderungsrente { get; set; }
    public decimal? Halbwaisenrente { get; set; }
    public decimal? KleineWitwenrente { get; set; }
    public DateTime? LastUpdate { get; set; }
    public int? PersonArt { get; set; }
    public string? RABemerkung { get; set; }
    public DateTime? RADatumVon { get; set; }
    public decimal? RAEntgeltpunkte { get; set; }
    public decimal? Rente { get; set; }
    public decimal? RentenErreicht { get; set; }
    public decimal? RentenKuenftig { get; set; }
    /// <summary>
    /// The adjustment amounts and rates come in pairs numbered 1 and 2. Each is stored on its own,
    /// and nothing here links a Betrag to its Satz.
    /// </summary>
    public decimal? Rentenanpasssungsbetrag1 { get; set; }
    public decimal? Rentenanpasssungsbetrag2 { get; set; }
    public decimal? Rentenanpasssungssatz1 { get; set; }
    public decimal? Rentenanpasssungssatz2 { get; set; }
    public string? Rentenart { get; set; }
    public decimal? Rentenwert { get; set; }
    public decimal? Steigerung { get; set; }
    public decimal? VolleErwerbsminderungsrente { get; set; }
    public decimal? Vollwaisenrente { get; set; }
}
