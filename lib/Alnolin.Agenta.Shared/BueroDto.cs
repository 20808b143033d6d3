/*
 * Holds an office with name, number, extra line and address, plus a sample instance.
 */
namespace Alnolin.Agenta.Shared;

/// <summary>An office.</summary>
public class BueroDto : AgentaDto
{
    /// <summary>
    /// The example program sends an office without Id to BueroService.Update and loads it back by
    /// the returned Id.
    /// </summary>
    public decimal Id { get; set; }
    public string Name { get; set; } = "";
    public string Nummer { get; set; } = "";
    public string Zusatz { get; set; } = "";
    public Adresse Adresse { get; set; } = new();

    public static BueroDto Fake => new()
    {
        Id = 1,
        Name = "Hauptbüro",
        Nummer = "1",
        Zusatz = "2. Etage",
        Adresse = new Adresse { Strasse = "Marktplatz", Hausnummer = "1", Postleitzahl = "12345", Ort = "Musterstadt", Landeskennzeichen = "D" },
    };
}
