using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;

namespace Alnolin.Fib4.Shared;

/// <summary>The answer of the global search: the records found (All), the household persons of the contracts and
/// properties among them, the saved tags, and the notes of the run.</summary>
public class Suchergebnis
{
    readonly List<AgentaDto> all = [];

    public IEnumerable<AgentaDto> All => all;
    public IEnumerable<VertragsDto> Vertraege => all.OfType<VertragsDto>();
    public IEnumerable<ImmobilienDto> Immobilien => all.OfType<ImmobilienDto>();
    public List<PersonenLookupDto> Personen { get; set; } = [];
    public Dictionary<decimal, List<decimal>> PersonenIdsJeKunde { get; set; } = [];
    public Dictionary<string, string> Tags { get; set; } = [];
    public string? Suchtext { get; set; }
    public string? SystemNachricht { get; set; }
    /// <summary>A search definition hit the id cap: more records may match.</summary>
    public bool Begrenzt { get; set; }

    public void AddRange(IEnumerable<AgentaDto> dtos) => all.AddRange(dtos);

    /// <summary>Groups the records by their type, keeping the order within each type.</summary>
    public void Sort()
    {
        var sorted = all.OrderBy(d => d.GetType().Name, StringComparer.Ordinal).ToList();
        all.Clear();
        all.AddRange(sorted);
    }
}
