/*
 * Holds one depot position: ISIN, WKN and name, units, unit price, and a value with currency and
 * valuation date.
 */
namespace Alnolin.Agenta.Shared;

public class DepPosition
{
    public decimal? Anteile { get; set; }
    public decimal? Anteilspreis { get; set; }
    public int ID { get; set; }
    public string? ISIN { get; set; }
    public string? Name { get; set; }
    public string? WKN { get; set; }
    public string? Waehrung { get; set; }
    /// <summary>
    /// Wert is stored beside Anteile and Anteilspreis; nothing here computes it from them.
    /// </summary>
    public decimal? Wert { get; set; }
    public DateTime? WertDatum { get; set; }
}
