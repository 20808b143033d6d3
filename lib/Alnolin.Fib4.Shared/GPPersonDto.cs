namespace Alnolin.Fib4.Shared;

/// <summary>A person of the customer's household; PersonArt 1 is the head, 2 the partner, 3.. the children.</summary>
public class GPPersonDto(decimal id, string name, int? personArt, DateTime? geburtsdatum)
{
    public decimal ID { get; set; } = id;
    public string Name { get; set; } = name;
    public int? PersonArt { get; set; } = personArt;
    public DateTime? Geburtsdatum { get; set; } = geburtsdatum;
}
