/*
 * Describes an employee for editing: personal data, address, account type, DatevNr, and the
 * VSHHoehe and VSHBeitrag amounts. It also has one list per detail area, such as client
 * memberships, bank accounts, career levels, offices, registrations, absences, superiors and means
 * of communication. Every list and the address start out non-null. Fake builds a new sample
 * employee with one membership and one phone entry on each access.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>An employee with the detail lists of the employee screen.</summary>
public class MitarbeiterDto : AgentaDto
{
    /// <summary>
    /// The members take the values 0 to 4 in declaration order, so reordering them changes the
    /// numbers they stand for. A new instance has Kontotyp Angestellter because that is 0.
    /// </summary>
    public enum Kontotypen
    {
        Angestellter,
        Selbstraendig,
        Angestellter_bei_FDL,
        Konto,
        Regionalkonto,
    }

    public decimal Id { get; set; }
    public string? Nummer { get; set; }
    public string? Name { get; set; }
    public string? Vorname { get; set; }
    public string? Zusatz { get; set; }
    public string? Titel { get; set; }
    /// <summary>
    /// A char, so an unset gender is '\0' rather than null; Fake uses 'M'.
    /// </summary>
    public char Geschlecht { get; set; }
    public DateTime? Geburtsdatum { get; set; }
    public string? Geburtsort { get; set; }
    public string? Beruf { get; set; }
    public string? Bemerkung { get; set; }
    public Adresse Adresse { get; set; } = new();
    public DateTime? TeatigSeit { get; set; }
    public Kontotypen Kontotyp { get; set; }
    /// <summary>
    /// Typed as object, so it takes a value of any type; a reader has to check what it actually
    /// holds.
    /// </summary>
    public object? DatevNr { get; set; }
    public decimal VSHHoehe { get; set; }
    public decimal VSHBeitrag { get; set; }

    /// <summary>
    /// Client memberships with Eintritt and Austritt dates; an employee can belong to several
    /// clients over time.
    /// </summary>
    public List<MitarbeiterMandantenDto> Mandanten { get; set; } = [];
    public List<BankDto> Konten { get; set; } = [];
    public List<StufenDto> Stufen { get; set; } = [];
    public List<BueroDetDto> Bueros { get; set; } = [];
    public List<RegisterDto> Register { get; set; } = [];
    public List<DirektvertragsDto> Direktvertraege { get; set; } = [];
    public List<ZusatzDto> Zusaetze { get; set; } = [];
    public List<FehlzeitenDto> Fehlzeiten { get; set; } = [];
    public List<KleinunternehmerDto> Kleinunternehmer { get; set; } = [];
    public List<ZufuehrerDto> Zufuehrer { get; set; } = [];
    public List<VorgesetztenDto> Vorgesetzte { get; set; } = [];
    public List<Kommunikation> Kommunikation { get; set; } = [];

    /// <summary>A sample employee.</summary>
    public static MitarbeiterDto Fake => new()
    {
        Id = 31669,
        Nummer = "4711",
        Name = "Mustermann",
        Vorname = "Max",
        Geschlecht = 'M',
        Geburtsdatum = new DateTime(1975, 5, 17),
        Adresse = new Adresse { Strasse = "Hauptstraße", Hausnummer = "1", Postleitzahl = "17033", Ort = "Neubrandenburg", Landeskennzeichen = "D" },
        Kontotyp = Kontotypen.Selbstraendig,
        Mandanten = [new MitarbeiterMandantenDto { ID = 1, Mandant = 10054, Eintritt = new DateTime(2010, 1, 1), Austritt = new DateTime(9999, 12, 31) }],
        Kommunikation = [new Kommunikation { ID = 1, Art = "Telefon", Nummer = "0395 123456" }],
    };
}
