/*
 * Extends VertragsDto with optional BUZ fields, premium data and an optional Risiken reference,
 * plus two non-nullable ids.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class BVDto : VertragsDto
{
    public string? BUZBeruf { get; set; }
    public string? BUZGruppe { get; set; }
    public DateTime? BUZLst { get; set; }
    public decimal? BUZRente { get; set; }
    public int? BUZRisiko { get; set; }
    public DateTime? BeitragBis { get; set; }
    public decimal? BruttoBeitrag { get; set; }
    public long LVID { get; set; }
    public int? Rentensteigerung { get; set; }
    public int? Tarifart { get; set; }
    public string? Ueberschuss { get; set; }
    /// <summary>
    /// VP is text here, whereas VerbundeneLeben, FrvRvDto and GFVDto hold VP as decimal?.
    /// </summary>
    public string? VP { get; set; }
    /// <summary>
    /// VPID is a non-nullable decimal that reads 0 until set, while LVID beside it is a long.
    /// </summary>
    public decimal VPID { get; set; }
    public Risiken? VPRisiken { get; set; }
}
