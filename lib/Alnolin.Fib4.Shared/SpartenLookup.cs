/*
 * Describes a line of business for selection lists: a short code such as PH in Nummer, its name in
 * Art, and its group. Fake builds a new sample on each access.
 */
namespace Alnolin.Fib4.Shared;

/// <summary>A line of business in lookup lists.</summary>
public class SpartenLookup
{
    public decimal Id { get; set; }
    public string Nummer { get; set; } = "";
    public string Art { get; set; } = "";
    public string Gruppe { get; set; } = "";

    public static SpartenLookup Fake => new() { Id = 1, Nummer = "PH", Art = "Privathaftpflicht", Gruppe = "Sachversicherungen" };
}
