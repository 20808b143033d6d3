/*
 * Adds one contract kind's fields to VertragsDto as data only. Many names match RLVDto's, but the
 * two classes are unrelated siblings.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class SGDto : VertragsDto
{
    public int? AnzahlKinder { get; set; }
    public BUZ BUZ { get; set; }
    public decimal? BeguenstigtLeben { get; set; }
    public decimal? BeguenstigtTod { get; set; }
    public DateTime? BeitragBis { get; set; }
    public decimal? BruttoBeitrag { get; set; }
    public decimal? GarRente { get; set; }
    /// <summary>
    /// LVID is an int here, while RLVDto and RVDto use a long.
    /// </summary>
    public int LVID { get; set; }
    public int? RentenDynamik { get; set; }
    public string? TFVerlauf { get; set; }
    /// <summary>
    /// UZV and UZV_Summe are separate nullable properties, and nothing here ties the flag to the
    /// amount.
    /// </summary>
    public bool? UZV { get; set; }
    public decimal? UZV_Summe { get; set; }
    public string? Ueberschuss { get; set; }
    public decimal? VP1 { get; set; }
    public Risiken? VP1Risiken { get; set; }
    public VerbundeneLeben VerbundeneLeben { get; set; }
    public decimal? VersSumme { get; set; }
}
