/*
 * Extends VertragsDto with optional benefit values, mostly int?, plus beneficiary and person ids.
 * GUVID is the only non-nullable field.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class GUVDto : VertragsDto
{
    public int? BasisInv { get; set; }
    /// <summary>
    /// BeguenstigtID is a decimal? here but a long? in PUVDto, and GUVID is an int where PUVID is a
    /// long, so copying between them needs conversion.
    /// </summary>
    public decimal? BeguenstigtID { get; set; }
    public int? Bergung { get; set; }
    public string? Beruf { get; set; }
    public int? ErheblicheGebrechen { get; set; }
    public int GUVID { get; set; }
    public string? Gefahrengruppe { get; set; }
    public int? Genesung { get; set; }
    public decimal? Haushaltshilfegeld { get; set; }
    public int? Insekt { get; set; }
    public int? KHTG { get; set; }
    public int? KTG { get; set; }
    public int? KTGKarenz { get; set; }
    public int? KosmOp { get; set; }
    public int? Kraft { get; set; }
    public int? Kur { get; set; }
    public int? Progression { get; set; }
    public int? Rente { get; set; }
    public int? RoomingLeistung { get; set; }
    public int? RueckGew { get; set; }
    public int? SofortLst { get; set; }
    public int? Todesfall { get; set; }
    public int? Uebergang { get; set; }
    public decimal? VerspersonID { get; set; }
    public int? VollInv { get; set; }
    /// <summary>
    /// VorKuendigung declares no members, so any non-null value stored here is unnamed.
    /// </summary>
    public VorKuendigung? VorvertragGekuendigtDurch { get; set; }
}
