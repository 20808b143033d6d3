/*
 * Base class for most contract data types here. It holds the fields its derived classes share,
 * including decimal references and two lists of related contracts. Its only logic,
 * GetRelevantPersonIds, returns VNID as a one-element sequence, so related persons on other fields
 * are not included.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class VertragsDto : AgentaDto
{
    public string? AV1 { get; set; }
    /// <summary>
    /// AV1ID is a plain decimal that reads zero when unset, while AV2ID is nullable. Only a missing
    /// second AV can therefore be told apart from a zero.
    /// </summary>
    public decimal AV1ID { get; set; }
    public string? AV2 { get; set; }
    public decimal? AV2ID { get; set; }
    public string? Agenturnummer { get; set; }
    public string? AltePolicenummer { get; set; }
    /// <summary>
    /// Antragsdatum, Beginndatum and EndeDatum are non-nullable and read DateTime.MinValue until
    /// set. SPAbDatum, Umstellung, WeitervermittlungAm and Wiedervorlage are nullable.
    /// </summary>
    public DateTime Antragsdatum { get; set; }
    public string? Antragsnummer { get; set; }
    public DateTime Beginndatum { get; set; }
    public decimal Beitrag { get; set; }
    public string? Bemerkung { get; set; }
    public bool DirektVermittlung { get; set; }
    public decimal? Dynamik { get; set; }
    public decimal Einheiten { get; set; }
    public DateTime EndeDatum { get; set; }
    public bool GemeinsamVermittelt { get; set; }
    public bool Generalagentur { get; set; }
    public string? GesKurz { get; set; }
    public string? Gesellschaft { get; set; }
    public decimal GesellschaftsId { get; set; }
    public bool Gewerbe { get; set; }
    public decimal Id { get; set; }
    public decimal KBID { get; set; }
    public string? Kennzeichen { get; set; }
    public string? Kundenbetreuer { get; set; }
    public string? Mandant { get; set; }
    public decimal MandantID { get; set; }
    public bool MitZahlungsquittierung { get; set; }
    public string? NvmMnr { get; set; }
    public string? Policenummer { get; set; }
    public string? Produkt { get; set; }
    public decimal ProduktID { get; set; }
    public decimal Provisionsbeitrag { get; set; }
    public DateTime? SPAbDatum { get; set; }
    public decimal? Sicherungsobergrenze { get; set; }
    public string? Sparte { get; set; }
    public string? Tarif { get; set; }
    public DateTime? Umstellung { get; set; }
    public string? VN { get; set; }
    public decimal VNID { get; set; }
    public decimal VN_KID { get; set; }
    public decimal Vermittlerprozente { get; set; }
    public decimal VertraegeKID { get; set; }
    public bool VertragGehoertZuMarketing { get; set; }
    /// <summary>
    /// Uses the enum nested in VertragsstatusDto. Unset, it holds the enum's first member,
    /// Stammdaten.
    /// </summary>
    public VertragsstatusDto.Vertragsstatus Vertragsstatus { get; set; }
    /// <summary>
    /// VerwandtMit and VerwandtVon both start empty. Each VerwandtDto entry names the other
    /// contract by VertragsID and gives the kind of link.
    /// </summary>
    public List<VerwandtDto> VerwandtMit { get; set; } = [];
    public List<VerwandtDto> VerwandtVon { get; set; } = [];
    public bool Vollmacht { get; set; }
    public bool VollmachtKorrespondenz { get; set; }
    public string? Waehrung { get; set; }
    public bool Weitervermittlung { get; set; }
    public DateTime? WeitervermittlungAm { get; set; }
    public decimal Wertungssumme { get; set; }
    public DateTime? Wiedervorlage { get; set; }
    public Zahlweisen Zahlweise { get; set; }

    /// <summary>The persons the search shows with the contract: its policyholder.</summary>
    public IEnumerable<decimal> GetRelevantPersonIds() => [VNID];
}
