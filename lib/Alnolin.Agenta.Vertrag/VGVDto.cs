/*
 * Adds one contract kind's fields to VertragsDto as data properties, plus a static Fake that
 * builds a sample instance. Nearly every property it adds is nullable. The exceptions are VGVID
 * and the Betriebsarten list.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class VGVDto : VertragsDto
{
    public bool? Ableitungsrohre { get; set; }
    public bool? Angebracht { get; set; }
    public int? Bauart { get; set; }
    public int? Bauaustattung { get; set; }
    public int? Baujahr { get; set; }
    public int? Berechnungsvorgabe { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null, like the property of the same name in VHDto.
    /// </summary>
    public List<int> Betriebsarten { get; set; } = [];
    public int? Carports { get; set; }
    public int? Dachform { get; set; }
    public bool? Denkmalschutz { get; set; }
    public bool? DurchgehendVV { get; set; }
    public bool? Einliegerwohnung { get; set; }
    public bool? Feuerrohbau { get; set; }
    public bool? Fussbodenheizung { get; set; }
    public bool? GVElementar { get; set; }
    public bool? GVFeuer { get; set; }
    public bool? GVLWasser { get; set; }
    public bool? GVSturm { get; set; }
    public int? Garagen { get; set; }
    public bool? GebBewohn { get; set; }
    public string? GebObjArt { get; set; }
    public int? GeschossAnzahl { get; set; }
    public int? JahrDichtigkeit { get; set; }
    public bool? Keller { get; set; }
    /// <summary>
    /// LWSchaeden and Leitungswasserschaeden are two separate nullable counts, and nothing here
    /// keeps them in step.
    /// </summary>
    public int? LWSchaeden { get; set; }
    public int? Leitungswasserschaeden { get; set; }
    public bool? Maengel { get; set; }
    public bool? Mutwillige { get; set; }
    public int? NGBetrag { get; set; }
    public int? NGQM { get; set; }
    public decimal? Neubauwert { get; set; }
    public int? Nutzung { get; set; }
    public decimal? ObjWert { get; set; }
    public string? Objekt { get; set; }
    public bool? Rauchmelder { get; set; }
    public int? Schwimmbad { get; set; }
    public decimal? SchwimmbadNutzflaeche { get; set; }
    public decimal? Selbstbeteiligung { get; set; }
    public bool? Sonnenkollektoren { get; set; }
    public decimal? SonnenkollektorenWert { get; set; }
    public long VGVID { get; set; }
    /// <summary>
    /// VS1914 and VSErmittlung are nullable ints beside the decimal Versicherungssumme, and nothing
    /// here derives one from another.
    /// </summary>
    public int? VS1914 { get; set; }
    public int? VSErmittlung { get; set; }
    public decimal? Versicherungssumme { get; set; }
    public int? VorschaedenAnzahl { get; set; }
    public decimal? VorschaedenHoehe { get; set; }
    public VorKuendigung? VorvertragGekuendigtDurch { get; set; }
    public bool? Waschmaschinen { get; set; }
    public bool? Wiederaufforstung { get; set; }
    public decimal? qmGesamt { get; set; }
    public decimal? qmWohnflKeller { get; set; }
    /// <summary>
    /// Fake builds a new instance on every read, so changing one sample never affects the next. It
    /// fills only base-class fields: a one-year term, a yearly Beitrag of 480 and status Vertrag.
    /// Every VGVDto-specific property stays null, Betriebsarten stays empty and VGVID stays zero.
    /// Sparte is set to "VGV" by hand, not derived from the type.
    /// </summary>
    public static VGVDto Fake => new()
    {
        Id = 1,
        Sparte = "VGV",
        Antragsnummer = "A-1001",
        Policenummer = "VGV-4711",
        Beginndatum = new DateTime(2024, 1, 1),
        EndeDatum = new DateTime(2025, 1, 1),
        Beitrag = 480m,
        Zahlweise = Zahlweisen.Jaehrlich,
        Vertragsstatus = VertragsstatusDto.Vertragsstatus.Vertrag,
        Produkt = "Wohngebäude Komfort",
        Gesellschaft = "Muster Versicherung AG",
    };
}
