/*
 * Holds one entry of a customer's interaction history. The employee appears both as the nullable
 * id MID and as name and number texts, next to a description and a link.
 */
namespace Alnolin.Fib4.Shared;

/// <summary>One entry of a customer's interaction history.</summary>
public class Fib4InteraktionDto
{
    public decimal Id { get; set; }
    public string? Art { get; set; }
    public DateTime? Datum { get; set; }
    public decimal? MID { get; set; }
    public string? Mitarbeiter { get; set; }
    public string? MitarbeiterNr { get; set; }
    public string? Beschreibung { get; set; }
    public string? Link { get; set; }
}
