/*
 * Holds the criteria of the contract search as text, even the dates Antragsdatum and Beginndatum
 * and the premium Beitrag. Turning them into dates or numbers is left to whatever runs the search,
 * and Fib4SuchDto adds more criteria.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

public class SuchDto
{
    public string? ANR { get; set; }
    public string? AgenturNr { get; set; }
    public string? Antragsdatum { get; set; }
    public string? Beginndatum { get; set; }
    public string? Beitrag { get; set; }
    public string? Bemerkung { get; set; }
    public string? Betreuer { get; set; }
    public string? GNr { get; set; }
    public string? KNr { get; set; }
    public string? Kennzeichen { get; set; }
    public string? MNr { get; set; }
    public string? PNr { get; set; }
    public string? ProdNr { get; set; }
    public string? Sparte { get; set; }
    public string? Status { get; set; }
    public string? V2 { get; set; }
    public string? VNr { get; set; }
}
