/*
 * Extends the SuchDto contract criteria with a commercial flag, transfer, conversion and
 * insured-person texts, and further named criteria, which start empty.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

public class Fib4SuchDto : SuchDto
{
    public bool? Gewerbe { get; set; }
    public string? Uebertragung { get; set; }
    public string? Umstellung { get; set; }
    public string? VersichertePerson { get; set; }
    public Dictionary<string, string> WeitereKriterien { get; set; } = [];
}
