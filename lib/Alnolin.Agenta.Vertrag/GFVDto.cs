/*
 * Extends VertragsDto with premium, investment and risk fields plus a Positionen list of
 * FLVZusaetze entries that starts empty.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class GFVDto : VertragsDto
{
    /// <summary>
    /// A separate type from FRVDto.Anlagekonzepte despite the shared name, so moving a value
    /// between them needs an explicit cast. It declares no members.
    /// </summary>
    public enum Anlagekonzepte
    {
    }

    public Anlagekonzepte? Anlagekonzept { get; set; }
    public DateTime? BeitragBis { get; set; }
    public string? Beruf { get; set; }
    public decimal? BruttoBeitrag { get; set; }
    public string? FondsTyp { get; set; }
    public decimal? Investmentguthaben { get; set; }
    public DateTime? InvestmentguthabenVom { get; set; }
    /// <summary>
    /// LVID is an int here but a long in FLVDto, FRVDto, KLVDto and BVDto.
    /// </summary>
    public int LVID { get; set; }
    public DateTime? LeistungBis { get; set; }
    public List<FLVZusaetze> Positionen { get; set; } = [];
    public decimal? Rendite { get; set; }
    public decimal? Rente { get; set; }
    public int? Rentensteigerung { get; set; }
    public string? Risikogruppe { get; set; }
    public decimal? Risikozuschlag { get; set; }
    public string? Ueberschussverwendung { get; set; }
    public decimal? VP { get; set; }
    public Risiken? VPRisiken { get; set; }
}
