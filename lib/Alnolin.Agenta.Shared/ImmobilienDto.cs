namespace Alnolin.Agenta.Shared;

/// <summary>A property of a customer; Eigentuemer maps each owning person's id to the share in percent.</summary>
public class ImmobilienDto : AgentaDto
{
    public int Id { get; set; }
    public decimal KundenID { get; set; }
    public Adresse? Adresse { get; set; }
    public string? Bezeichnung { get; set; }
    public Dictionary<decimal, decimal>? Eigentuemer { get; set; }

    public static ImmobilienDto Fake => new()
    {
        Id = 1,
        KundenID = 1,
        Bezeichnung = "Einfamilienhaus",
        Adresse = new Adresse { Strasse = "Gartenweg", Hausnummer = "3", Postleitzahl = "12345", Ort = "Musterstadt", Landeskennzeichen = "D" },
        Eigentuemer = new() { [1] = 50, [2] = 50 },
    };
}
