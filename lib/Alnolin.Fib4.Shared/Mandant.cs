using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

public class Mandant
{
    public decimal ID { get; set; }
    public string? Name { get; set; }
    public string? Nummer { get; set; }
    /// <summary>The clients a user of this client may see: the client itself.</summary>
    public static List<Mandant> EigeneMandanten(decimal mandant) => [new Mandant { ID = mandant }];
}
