/*
 * Holds a rider's details: premium share, occupation, group, pension, its increase, terms and
 * surcharge, all nullable so a new object has nothing set.
 */
namespace Alnolin.Agenta.Shared;

public class BUZ
{
    /// <summary>
    /// Both nested enums declare no members, so any value they hold is a cast integer.
    /// </summary>
    public enum BUZUeberschuss
    {
    }

    public enum BUZBerechnungsvorgabe
    {
    }

    public decimal? Beitragsanteil { get; set; }
    public BUZBerechnungsvorgabe? Berechnungsvorgabe { get; set; }
    public string? Beruf { get; set; }
    public bool? DynHv { get; set; }
    public string? Gruppe { get; set; }
    public DateTime? Leistungszeit { get; set; }
    public decimal? Rente { get; set; }
    public int? Rentensteigerung { get; set; }
    public DateTime? Risikozeit { get; set; }
    public int? Risikozuschlag { get; set; }
    public BUZUeberschuss? Ueberschuss { get; set; }
}
