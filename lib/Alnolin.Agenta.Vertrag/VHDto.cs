/*
 * Adds one contract kind's fields to VertragsDto as data. VHID and the Betriebsarten list are the
 * only properties it adds that are not nullable.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class VHDto : VertragsDto
{
    public string? Bedingungswerk { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null, as in VGVDto.
    /// </summary>
    public List<int> Betriebsarten { get; set; } = [];
    public string? BuergschaftArt { get; set; }
    /// <summary>
    /// All the DnO-prefixed properties are nullable, so a contract that leaves them out keeps each
    /// one null rather than zero or false.
    /// </summary>
    public int? DnOMaximierung { get; set; }
    public bool? DnOPersoenlicheDnO { get; set; }
    public decimal? DnOSelbstbehalt { get; set; }
    public bool? DnOSelbstbehaltsdeckungVorstand { get; set; }
    public bool? DnOUnternehmensdeckung { get; set; }
    public decimal? DnOVersicherungssumme { get; set; }
    public decimal? Jahresumsatz { get; set; }
    public int? MaximierungVermoegenschaden { get; set; }
    public int? Personen { get; set; }
    public decimal? SelbstbehaltCyber { get; set; }
    public decimal? SelbstbehaltVermoegenschaden { get; set; }
    public decimal? SelbstbehaltVertrauensschaden { get; set; }
    public bool? UpdateGarantie { get; set; }
    /// <summary>
    /// VHID is an int, while VGVID and RSID are longs.
    /// </summary>
    public int VHID { get; set; }
    public int? VersUmfang { get; set; }
    public decimal? Versicherungssumme { get; set; }
    public decimal? VersicherungssummeCyber { get; set; }
    public int? VertrauensschadenMaximierung { get; set; }
    public decimal? VertrauensschadenVersicherungssumme { get; set; }
    public decimal? WarenkreditVersicherungssumme { get; set; }
}
