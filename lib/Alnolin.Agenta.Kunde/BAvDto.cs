/*
 * Holds a company's pension details in the older form; every field is nullable, so a new object
 * has nothing set.
 */
namespace Alnolin.Agenta.Kunde;

/// <summary>Company pension details of a company, older form.</summary>
public class BAvDto
{
    /// <summary>
    /// Counts are paired with the date field that follows them, e.g. Durchdringung with
    /// DurchdringungDatum.
    /// </summary>
    public int? Durchdringung { get; set; }
    public DateTime? DurchdringungDatum { get; set; }
    public int? NeuAbschluesse { get; set; }
    public DateTime? NeuAbschluesseDatum { get; set; }
    public decimal? BWS { get; set; }
    public string? Gesellschaften { get; set; }
    public string? Tarife { get; set; }
    public string? Tarifgruppen { get; set; }
    public DateTime? Beratungsbeginn { get; set; }
    public bool? NeuerRahmenvertrag { get; set; }
    public decimal? VLHoehe { get; set; }
    public string? VLBemerkung { get; set; }
}
