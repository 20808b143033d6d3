/*
 * Holds a list of search results that starts empty rather than null.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

public class ExplorerExportauftrag
{
    public List<Fib4SuchErgebnisDto> Ergebnisse { get; set; } = [];
}
