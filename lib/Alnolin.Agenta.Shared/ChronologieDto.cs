/*
 * Holds one timeline entry: kind, remark, date, id and employee name, plus a sample.
 */
namespace Alnolin.Agenta.Shared;

public class ChronologieDto
{
    public string? Art { get; set; }
    public string? Bemerkung { get; set; }
    public DateTime Datum { get; set; }
    public decimal ID { get; set; }
    public string? Mitarbeiter { get; set; }
    /// <summary>
    /// Fake is expression-bodied, so every read yields a fresh sample entry.
    /// </summary>
    public static ChronologieDto Fake => new()
    {
        ID = 1,
        Datum = new DateTime(2024, 1, 15),
        Art = "Status",
        Bemerkung = "Vertrag",
        Mitarbeiter = "Muster",
    };
}
