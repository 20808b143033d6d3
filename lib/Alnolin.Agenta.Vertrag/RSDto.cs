/*
 * Adds one contract kind's fields to VertragsDto, as plain settable properties without logic.
 * Every property it adds is nullable except RSID, so a missing entry stays null rather than zero.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class RSDto : VertragsDto
{
    public int? ArtOpfer { get; set; }
    public int? ArtWohnungGeb { get; set; }
    public int? Berechnungsvorgabe { get; set; }
    public bool? DurchgehendVV { get; set; }
    public int? ErstberatungOhneSB { get; set; }
    public int? Familienrechtsschutz { get; set; }
    public int? Internetrechtsschutz { get; set; }
    public int? Motorrechtsschutz { get; set; }
    public int? NichtSelbst { get; set; }
    /// <summary>
    /// Objekt1 to Objekt5 are five fixed pairs of amount and label, each half nullable on its own.
    /// A sixth object would need new properties here, and nothing keeps an amount and its label
    /// filled together.
    /// </summary>
    public decimal? Objekt1Betrag { get; set; }
    public string? Objekt1Bezeichnung { get; set; }
    public decimal? Objekt2Betrag { get; set; }
    public string? Objekt2Bezeichnung { get; set; }
    public decimal? Objekt3Betrag { get; set; }
    public string? Objekt3Bezeichnung { get; set; }
    public decimal? Objekt4Betrag { get; set; }
    public string? Objekt4Bezeichnung { get; set; }
    public decimal? Objekt5Betrag { get; set; }
    public string? Objekt5Bezeichnung { get; set; }
    public bool? PrivBeruf { get; set; }
    public bool? PrivVerk { get; set; }
    public bool? PrivWohnGrund { get; set; }
    public long RSID { get; set; }
    /// <summary>
    /// SBabs is a decimal and SBquot an int. They are independent properties and nothing here stops
    /// both being set at once.
    /// </summary>
    public decimal? SBabs { get; set; }
    public int? SBquot { get; set; }
    public decimal? Tarifauswahl { get; set; }
    public bool? VSDeckUnb { get; set; }
    public int? VSDeckung { get; set; }
    public int? VSKaution { get; set; }
    public int? VWGerichtsschutz { get; set; }
    public int? VerkKrad { get; set; }
    public int? VerkPKW { get; set; }
    public int? Verkehr { get; set; }
    public int? VorschaedenAnzahl { get; set; }
    public decimal? VorschaedenHoehe { get; set; }
    /// <summary>
    /// Uses the same nullable VorKuendigung property as URDto and VGVDto.
    /// </summary>
    public VorKuendigung? VorvertragGekuendigtDurch { get; set; }
    public int? WohnSelbst { get; set; }
    public int? WohnSelbstAnz { get; set; }
    public int? WohnVerm { get; set; }
    public int? WohnVermAnz { get; set; }
    public int? WuGObjektart { get; set; }
    public string? Zielgruppe { get; set; }
}
