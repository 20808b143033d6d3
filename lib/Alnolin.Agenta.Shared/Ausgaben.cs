/*
 * Holds a person's monthly expenses as one decimal per item, grouped as housing, telecom and
 * media, daily living and leisure, family and education, and savings, transport and financial
 * obligations.
 */
namespace Alnolin.Agenta.Shared;

/// <summary>Monthly expenses of a person.</summary>
public class Ausgaben
{
    /// <summary>
    /// ID is an int, like in Einnahmen, while Steuern uses a decimal ID.
    /// </summary>
    public int ID { get; set; }
    /// <summary>
    /// Kaltmiete through Nebenkosten are the housing costs.
    /// </summary>
    public decimal Kaltmiete { get; set; }
    public decimal Wasser { get; set; }
    public decimal Heizung { get; set; }
    public decimal Strom { get; set; }
    public decimal Neuanschaffung { get; set; }
    public decimal Nebenkosten { get; set; }
    /// <summary>
    /// TelefonFest through NeuanschaffungTele are phone, internet and television costs.
    /// </summary>
    public decimal TelefonFest { get; set; }
    public decimal TelefonMobil { get; set; }
    public decimal Internet { get; set; }
    public decimal Fernsehgebuehren { get; set; }
    public decimal PayTV { get; set; }
    public decimal Kabel { get; set; }
    public decimal NeuanschaffungTele { get; set; }
    /// <summary>
    /// EinkaeufeErnaehrung through ReisenUndUrlaub are daily living and leisure costs.
    /// </summary>
    public decimal EinkaeufeErnaehrung { get; set; }
    public decimal Shopping { get; set; }
    public decimal Restaurantbesuche { get; set; }
    public decimal Kultur { get; set; }
    public decimal Sport { get; set; }
    public decimal ReisenUndUrlaub { get; set; }
    public decimal Gesundheit { get; set; }
    public decimal Bildung { get; set; }
    public decimal Kinderbetreuung { get; set; }
    public decimal Kinderfreizeit { get; set; }
    public decimal Ausbildung { get; set; }
    public decimal Kraftstoff { get; set; }
    /// <summary>
    /// Ruecklagen onwards are savings, transport, financing and other obligations.
    /// </summary>
    public decimal Ruecklagen { get; set; }
    public decimal OeffentlicheVerkehrsmittel { get; set; }
    public decimal Finanzierung { get; set; }
    public decimal Zahlungsart { get; set; }
    public decimal Sparvertraege { get; set; }
    public decimal VersicherungsSummen { get; set; }
    public decimal Unterhaltszahlungen { get; set; }
}
