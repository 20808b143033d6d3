/*
 * Holds one appointment of a consultation: time, place, the adviser, an optional Beisitzer, and
 * the ids of participants and topics. The occasion and the kind of contact are stored as small
 * numbers that index two fixed name tables.
 */
namespace Alnolin.Fib4.Shared;

/// <summary>An appointment of a consultation; Anlass and Kontaktart index Anlassnamen and Kontaktarten (Anlass 7: SonstigerAnlass).</summary>
public class GPTerminDto
{
    /// <summary>
    /// Indexed by Anlass: 1 gives Folgegespräch and 7 gives Sonstiger Anlass. Only 0 to 7 name an
    /// entry. All appointments share this one array.
    /// </summary>
    public static string[] Anlassnamen { get; } = ["Erstgespräch", "Folgegespräch", "Jahresgespräch", "Analysegespräch", "Präsentation", "Schadenfall", "Service", "Sonstiger Anlass"];
    /// <summary>
    /// Indexed by Kontaktart, 0 to 3; for example 2 gives Video.
    /// </summary>
    public static string[] Kontaktarten { get; } = ["Persönlich", "Telefon", "Video", "E-Mail"];

    public int ID { get; set; }
    public DateTime Zeit { get; set; }
    public string Ort { get; set; } = "";
    public decimal Berater { get; set; }
    public decimal? Beisitzer { get; set; }
    public byte Anlass { get; set; }
    public byte Kontaktart { get; set; }
    public string SonstigerAnlass { get; set; } = "";
    public string Weitere { get; set; } = "";
    public string? SMS { get; set; }
    public List<decimal> TeilnehmerIDs { get; set; } = [];
    public List<decimal> ThemenIDs { get; set; } = [];
}
