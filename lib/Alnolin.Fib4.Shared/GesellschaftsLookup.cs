/*
 * Describes an insurance company for selection lists, with number, names, a remark and its postal
 * address.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

public class GesellschaftsLookup
{
    public Adresse Adresse { get; set; }
    public string? Bemerkung { get; set; }
    public decimal Id { get; set; }
    public string? Kurzbezeichnung { get; set; }
    public string? Name { get; set; }
    public string? Nummer { get; set; }
    /// <summary>
    /// Builds a new sample on every access, so a caller may change it without affecting other
    /// callers.
    /// </summary>
    public static GesellschaftsLookup Fake => new()
    {
        Id = 1,
        Nummer = "100",
        Name = "Muster Versicherung AG",
        Kurzbezeichnung = "Muster",
        Adresse = new Adresse { Strasse = "Hauptstraße", Hausnummer = "1", Postleitzahl = "10115", Ort = "Berlin", Landeskennzeichen = "D" },
    };
}
