/*
 * Pairs an id with a display name; ExplorerSetup uses it for its client and employee choices.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

public class ExplorerLookup
{
    public ExplorerLookup(decimal id, string name)
    {
        ID = id;
        Name = name;
    }

    public decimal ID { get; set; }
    public string Name { get; set; }
}
