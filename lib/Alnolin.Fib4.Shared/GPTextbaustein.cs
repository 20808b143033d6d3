namespace Alnolin.Fib4.Shared;

/// <summary>A named HTML text block for the protocol.</summary>
public class GPTextbaustein(decimal id, string name, string html)
{
    public decimal ID { get; set; } = id;
    public string Name { get; set; } = name;
    public string Html { get; set; } = html;
}
