/*
 * Holds one fund entry of a contract with share, fund use, WKN or ISIN and name.
 */
namespace Alnolin.Agenta.Shared;

public class FLVZusaetze
{
    /// <summary>
    /// Freifonds is 0, so an unset Fondsnutzung reads as Freifonds.
    /// </summary>
    public enum eFondsnutzung
    {
        Freifonds,
        Wertsicherungsfonds,
    }

    public decimal? Anteil { get; set; }
    public eFondsnutzung Fondsnutzung { get; set; }
    public int ID { get; set; }
    public string? WKN_ISIN { get; set; }
    public string? Wertpapiername { get; set; }
}
