/*
 * Carries one customer's consultation as a whole. It holds the ids of consultation, customer,
 * client and employee, notes, and task texts for adviser, customer, assistance and specialist. It
 * also holds the lists the protocol works with: persons, topics, appointments, text blocks,
 * proposals, contacts and document packages. Every list, every dictionary and the short analysis
 * start out empty and non-null.
 */
namespace Alnolin.Fib4.Shared;

/// <summary>A conversation protocol (consultation) of a customer, with its appointments, topics and short analysis.</summary>
public class GespraechsprotokollDto
{
    public int BeratungsID { get; set; }
    public decimal KundenID { get; set; }
    public decimal MandantenID { get; set; }
    public decimal MitarbeiterID { get; set; }
    public bool KannAendern { get; set; }
    public string Kundennummer { get; set; } = "";
    public string VollerName { get; set; } = "";
    public string Notizen { get; set; } = "";
    public string AufgabenFDL { get; set; } = "";
    public string AufgabenKunde { get; set; } = "";
    public string AufgabenAssistenz { get; set; } = "";
    public string AufgabenSpezialist { get; set; } = "";
    public DateTime? Folgetermin { get; set; }
    public List<string> BesondereOrte { get; set; } = [];
    public List<GPPersonDto> Personen { get; set; } = [];
    public List<GPThemaDto> Themen { get; set; } = [];
    /// <summary>
    /// Maps a decimal topic id, of the same type as GPThemaDto.ID, to Frei, Ausgewaehlt or
    /// Analysiert.
    /// </summary>
    public Dictionary<decimal, GPThemenstatus> Themenstatus { get; set; } = [];
    public List<GPTerminDto> Termine { get; set; } = [];
    /// <summary>
    /// Maps decimal ids, of the same type as GPTerminDto.Berater and Beisitzer, to display texts.
    /// </summary>
    public Dictionary<decimal, string> Berater { get; set; } = [];
    public Dictionary<decimal, string> Beisitzer { get; set; } = [];
    public Dictionary<decimal, string> BeraterEmails { get; set; } = [];
    public List<GPTextbaustein> Textbausteine { get; set; } = [];
    public List<GPVorschlag> Vorschlaege { get; set; } = [];
    public List<GPKontakt> Kontakte { get; set; } = [];
    public List<GPDokumentpaket> Dokumentpakete { get; set; } = [];
    public GPKurzanalyse Kurzanalyse { get; set; } = new();
}
