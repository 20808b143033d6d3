/*
 * Shared base of SPADto and TGDto, which add nothing to it. It adds product fields to VertragsDto,
 * and VermAnlageID is the only non-nullable one.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class ZinsprodukteDto : VertragsDto
{
    public decimal? AktWert { get; set; }
    public string? Anlageart { get; set; }
    public bool? BonusArt { get; set; }
    public bool? BonusArtEnde { get; set; }
    public decimal? BonusHoehe { get; set; }
    public decimal? BonusHoeheProz { get; set; }
    public int? Fristigkeit { get; set; }
    public decimal? KostenKonto { get; set; }
    public bool? Nominal { get; set; }
    public bool? Riester { get; set; }
    public decimal? SparWunsch { get; set; }
    public decimal? SparZiel { get; set; }
    /// <summary>
    /// Spardauer is a nullable decimal, while Fristigkeit is a nullable int.
    /// </summary>
    public decimal? Spardauer { get; set; }
    public bool? VWL { get; set; }
    public decimal VermAnlageID { get; set; }
    public string? Verwendungszweck { get; set; }
    public bool? Zinsfest { get; set; }
    public decimal? Zinssatz { get; set; }
}
