/*
 * Extends VertragsDto with counts, flags, amounts and a Betriebsarten list that starts empty.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class FRSDto : VertragsDto
{
    public int? AnzMitarbeiterTeilzeit { get; set; }
    public int? AnzMitarbeiterVollzeit { get; set; }
    public int? AnzahlAnhaenger { get; set; }
    public int? AnzahlLKW { get; set; }
    public int? AnzahlPKW { get; set; }
    public string? Bedingungswerk { get; set; }
    public List<int> Betriebsarten { get; set; } = [];
    /// <summary>
    /// FRSID is a decimal, whereas most sibling DTOs use int or long for their ids.
    /// </summary>
    public decimal FRSID { get; set; }
    public bool? Inkassodienstleistung { get; set; }
    public decimal? Jahresumsatz { get; set; }
    public bool? RechtsberatungTelefonisch { get; set; }
    public decimal? Selbstbehalt { get; set; }
    /// <summary>
    /// Non-nullable, as is VersicherungssummeUnbegrenzt, so these read 0 and false until set.
    /// </summary>
    public int VersichertesRisiko { get; set; }
    public decimal? Versicherungssumme { get; set; }
    public bool VersicherungssummeUnbegrenzt { get; set; }
    public string? WeiterePrivatRS_GF { get; set; }
}
