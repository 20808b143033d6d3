/*
 * Holds one billing run of a client: its number, date, client id and name, plus a sample instance.
 */
namespace Alnolin.Agenta.Abrechnung;

/// <summary>A billing run of a client.</summary>
public class AbrechnungsDto
{
    public int Nummer { get; set; }
    public DateTime Datum { get; set; }
    public decimal MandantenId { get; set; }
    public string Name { get; set; } = "";

    /// <summary>
    /// Fake is expression-bodied, so each read builds a new instance.
    /// </summary>
    public static AbrechnungsDto Fake => new() { Nummer = 1, Datum = new DateTime(2024, 1, 31), MandantenId = 1, Name = "Musterfirma" };
}
