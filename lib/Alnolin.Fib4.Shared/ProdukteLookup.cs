/*
 * Describes a product for selection lists; Fake shows the Bezeichnung form "PH: Privathaftpflicht
 * Komfort (1)": line of business, long name, and number in brackets.
 */
namespace Alnolin.Fib4.Shared;

/// <summary>A product in lookup lists.</summary>
public class ProdukteLookup
{
    public decimal Id { get; set; }
    public string Nummer { get; set; } = "";
    public string Bezeichnung { get; set; } = "";
    public bool Aktiv { get; set; }

    public static ProdukteLookup Fake => new() { Id = 1, Nummer = "1", Bezeichnung = "PH: Privathaftpflicht Komfort (1)", Aktiv = true };
}
