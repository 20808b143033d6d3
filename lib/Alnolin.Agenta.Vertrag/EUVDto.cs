/*
 * Extends VertragsDto with fields close to those of BVDto. Here LVID is an int and BUZRisiko is a
 * decimal?, where BVDto uses a long and an int?, so values copied between the two need conversion.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class EUVDto : VertragsDto
{
    public string? BUZBeruf { get; set; }
    public string? BUZGruppe { get; set; }
    public DateTime? BUZLst { get; set; }
    public decimal? BUZRente { get; set; }
    public decimal? BUZRisiko { get; set; }
    public DateTime? BeitragBis { get; set; }
    public decimal? BruttoBeitrag { get; set; }
    public int LVID { get; set; }
    public int? Rentensteigerung { get; set; }
    public int? Tarifart { get; set; }
    public string? Ueberschuss { get; set; }
    public Risiken? VPRisiken { get; set; }
    public decimal? Versperson { get; set; }
}
