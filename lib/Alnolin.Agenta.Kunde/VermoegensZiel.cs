/*
 * Holds one asset goal of a person: horizon and target date, start and follow-up payments, a
 * follow-up rate plan, credit data, and liquidity and payout settings.
 */
namespace Alnolin.Agenta.Kunde;

/// <summary>An asset goal of a person, one per kind of goal.</summary>
public class VermoegensZiel
{
    /// <summary>
    /// Kinds start at 1; PersonenDto.Vermoegensziele uses them as dictionary keys.
    /// </summary>
    public enum ZielArt
    {
        Vermoegensaufbau = 1,
        Immobilie = 2,
        Altersvorsorge = 3,
        Liquiditaet = 4,
    }

    /// <summary>
    /// Person is decimal here, unlike the int Person of the AM and wish DTOs.
    /// </summary>
    public decimal Person { get; set; }
    public int Anlagehorizont { get; set; }
    public DateTime ZielDatum { get; set; }
    public decimal BeginnZahlung { get; set; }
    public decimal FolgeZahlung { get; set; }
    public DateTime FolgeZahlungsDatum { get; set; }
    public decimal FolgeRate { get; set; }
    public DateTime FolgeRatenBeginn { get; set; }
    public int FolgeRatenDauer { get; set; }
    public string? KreditArt { get; set; }
    public decimal KreditBetrag { get; set; }
    public int KreditLaufzeit { get; set; }
    public int LiquidierbarkeitFrist { get; set; }
    public int AusschuettungsModus { get; set; }
    public string? Freitext { get; set; }
}
