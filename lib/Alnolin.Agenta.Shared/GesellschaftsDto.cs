/*
 * Holds an insurance company with its number, name, kind, BaFin number, address and two lists of
 * detail rows, plus a sample.
 */
namespace Alnolin.Agenta.Shared;

/// <summary>An insurance company with its agency numbers and contact persons.</summary>
public class GesellschaftsDto : AgentaDto
{
    public decimal Id { get; set; }
    public string Nummer { get; set; } = "";
    public string Name { get; set; } = "";
    public string Art { get; set; } = "";
    /// <summary>The BaFin number as text; empty or a whole number.</summary>
    public string Bafin { get; set; } = "";
    public Adresse Adresse { get; set; } = new();
    /// <summary>
    /// Both lists start empty; their rows use ID 0 to mark a new entry.
    /// </summary>
    public List<AgenturnummerDto> Agenturnummern { get; set; } = [];
    public List<AnsprechpartnerDto> Ansprechpartner { get; set; } = [];

    /// <summary>
    /// Built anew on every read; its agency number is the main one and leaves Bis at
    /// DateTime.MinValue, meaning no date.
    /// </summary>
    public static GesellschaftsDto Fake => new()
    {
        Id = 1,
        Nummer = "100",
        Name = "Muster Versicherung AG",
        Art = "Versicherer",
        Bafin = "5342",
        Adresse = new Adresse { Strasse = "Versicherungsallee", Hausnummer = "5", Postleitzahl = "80331", Ort = "München", Landeskennzeichen = "D" },
        Agenturnummern = [new AgenturnummerDto { ID = 1, Nummer = "A-4711", Hauptnummer = true, Von = new DateTime(2020, 1, 1) }],
        Ansprechpartner = [new AnsprechpartnerDto { ID = 1, Name = "Frau Beispiel", Funktion = "Maklerbetreuerin", Telefon = "089 123456", EMail = "beispiel@muster-versicherung.example" }],
    };
}
