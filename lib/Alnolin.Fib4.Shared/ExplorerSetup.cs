/*
 * Holds the option lists the explorer offers: the names of extra export columns, clients and
 * employees as id and name pairs, status values and payment modes. Every list starts empty, never
 * null.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

public class ExplorerSetup
{
    public List<string> Exportspalten { get; set; } = [];
    public List<ExplorerLookup> Mandanten { get; set; } = [];
    public List<ExplorerLookup> Mitarbeiter { get; set; } = [];
    public List<string> Status { get; set; } = [];
    public List<string> Zahlweisen { get; set; } = [];
}
