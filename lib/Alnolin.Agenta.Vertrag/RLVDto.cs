/*
 * Adds one contract kind's fields to the shared contract fields of VertragsDto, as settable
 * properties with no logic. Most values are nullable, so null means the field was not filled.
 * BeginnZahlung and LVID are plain value types and read as zero when unset.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class RLVDto : VertragsDto
{
    public decimal? AblaufLst { get; set; }
    public int? AnzahlKinder { get; set; }
    public BUZ BUZ { get; set; }
    public decimal BeginnZahlung { get; set; }
    public decimal? BeguenstigtLeben { get; set; }
    public decimal? BeguenstigtTod { get; set; }
    public DateTime? BeitragBis { get; set; }
    public decimal? BruttoBeitrag { get; set; }
    public string? Foerderungsart { get; set; }
    public string? FondsName { get; set; }
    public string? FondsTyp { get; set; }
    public decimal? GarRente { get; set; }
    public decimal? GesRente { get; set; }
    /// <summary>
    /// LVID is a long here and in RVDto, but SGDto declares its LVID as an int, so values copied
    /// between them must fit the narrower type.
    /// </summary>
    public long LVID { get; set; }
    public decimal? Rendite { get; set; }
    public DateTime? RenteBegin { get; set; }
    public decimal? RentenDynamik { get; set; }
    public decimal? RueckKauf { get; set; }
    public DateTime? RueckKaufDatum { get; set; }
    public decimal? TFSumme { get; set; }
    public string? TFVerlauf { get; set; }
    public string? Ueberschuss { get; set; }
    public decimal? VP { get; set; }
    public Risiken? VPRisiken { get; set; }
    public VerbundeneLeben VerbundeneLeben { get; set; }
    public decimal? VersSumme { get; set; }
    public decimal? VerssummeDD { get; set; }
    public string? Verwendungszweck { get; set; }
}
