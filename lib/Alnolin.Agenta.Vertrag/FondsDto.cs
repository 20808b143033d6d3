/*
 * Base for AFDto, DFDto, ETFDto, GFDto, GMFDto, KRFDto and MFDto. These add nothing of their own,
 * so every fund field lives here.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class FondsDto : VertragsDto
{
    public DateTime? AnlAktDatum { get; set; }
    public decimal? AnlAktWert { get; set; }
    public string? Anlageart { get; set; }
    public decimal? AnteilPreis { get; set; }
    public decimal? AnzAnteile { get; set; }
    public decimal? Ausgabeauf { get; set; }
    public DateTime? BeitragBis { get; set; }
    public int? Fristigkeit { get; set; }
    /// <summary>
    /// Gesellschaften and InvestID are non-nullable decimals that read 0 until set. The other value
    /// fields are nullable.
    /// </summary>
    public decimal Gesellschaften { get; set; }
    public string? ISIN { get; set; }
    public decimal InvestID { get; set; }
    public decimal? Kaufkurs { get; set; }
    public decimal? Kontokosten { get; set; }
    public bool? Riester { get; set; }
    public bool? VWL { get; set; }
    public string? Vertragsnummer { get; set; }
    public string? Verwendungszweck { get; set; }
    public string? WKN { get; set; }
    public decimal? Zinssatz { get; set; }
}
