/*
 * Holds a person's income: net and gross pay per month and year, pay count, continued pay and tax
 * and social bases.
 */
namespace Alnolin.Agenta.Shared;

/// <summary>Income of a person.</summary>
public class Einnahmen
{
    public int ID { get; set; }
    public decimal NettoMonatlich { get; set; }
    public decimal BruttoMonatlich { get; set; }
    public decimal BruttoJaehrlich { get; set; }
    public decimal Gehaltsfortzahlung { get; set; }
    /// <summary>
    /// Decimal, so a fractional number of salaries can be stored.
    /// </summary>
    public decimal AnzahlGehaelter { get; set; }
    public decimal Berechnungsgrundlage { get; set; }
    public decimal SozVerspflichtigesEinkommen { get; set; }
    public decimal ZuVersteuerndesEinkommen { get; set; }
}
