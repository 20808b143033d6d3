/*
 * Adds one contract kind's fields to VertragsDto. Every property is nullable except UVID, a long.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class URDto : VertragsDto
{
    public int? BasisInv { get; set; }
    /// <summary>
    /// BeguenstigtID only holds a number, and nothing here loads or checks what it refers to.
    /// </summary>
    public long? BeguenstigtID { get; set; }
    public int? Bergung { get; set; }
    public string? Gefahrengruppe { get; set; }
    public int? Genesung { get; set; }
    public int? KHTG { get; set; }
    public int? KTG { get; set; }
    public int? KTGKarenz { get; set; }
    public int? KosmOp { get; set; }
    public int? Kur { get; set; }
    public int? Progression { get; set; }
    public int? Rente { get; set; }
    public int? SofortLst { get; set; }
    public int? Todesfall { get; set; }
    public long UVID { get; set; }
    public int? Uebergang { get; set; }
    public decimal? VP { get; set; }
    public VorKuendigung? VorvertragGekuendigtDurch { get; set; }
}
