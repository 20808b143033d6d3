/*
 * Extends VertragsDto with optional BUZ fields, beneficiary values, dates and a list of
 * FLVZusaetze entries. BeginnZahlung and LVID are the only non-nullable value fields.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class FLVDto : VertragsDto
{
    public decimal? AblaufLst { get; set; }
    public bool? BUZ { get; set; }
    public decimal? BUZ_Beitragsanteil { get; set; }
    public bool? BUZ_Beitragsbefreiung { get; set; }
    public DateTime? BUZ_Leistungszeit { get; set; }
    public decimal? BUZ_Rente { get; set; }
    public DateTime? BUZ_Risikozeit { get; set; }
    public decimal? BUZ_Risikozuschlag { get; set; }
    /// <summary>
    /// Reads 0 until set, so an unset value cannot be told from a real zero.
    /// </summary>
    public decimal BeginnZahlung { get; set; }
    public decimal? BeguenstigtLeben { get; set; }
    public decimal? BeguenstigtTod { get; set; }
    public DateTime? BeitragBis { get; set; }
    public string? Foerderungsart { get; set; }
    /// <summary>
    /// Starts as an empty list, so it can be filled without a null check.
    /// </summary>
    public List<FLVZusaetze> Fonds { get; set; } = [];
    public string? FondsName { get; set; }
    public string? FondsTyp { get; set; }
    public decimal? GesRente { get; set; }
    public long LVID { get; set; }
    public decimal? Rendite { get; set; }
    public DateTime? RenteBegin { get; set; }
    public decimal? RueckKauf { get; set; }
    public DateTime? RueckKaufDatum { get; set; }
    public decimal? TFSumme { get; set; }
    /// <summary>
    /// UZV is an int? here but a bool? in KLVDto, so values copied between the two need a mapping.
    /// </summary>
    public int? UZV { get; set; }
    public decimal? Versperson { get; set; }
    public string? Verwendungszweck { get; set; }
}
