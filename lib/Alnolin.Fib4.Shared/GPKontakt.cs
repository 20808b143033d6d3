namespace Alnolin.Fib4.Shared;

/// <summary>A mobile number or e-mail address of the customer (Person 0) or of one of its persons.</summary>
public class GPKontakt(decimal person, string name, string art, string wert)
{
    public decimal Person { get; set; } = person;
    public string Name { get; set; } = name;
    public string Art { get; set; } = art;
    public string Wert { get; set; } = wert;
}
