using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.DB;

/// <summary>
/// Contract for Fib4ProduktDto records: loading, saving and default creation. It also provides
/// Sparten, Spartengruppen, Haftpflichtarten and product lookups, and deletes formulas.
/// </summary>
public interface IProdukteService
{
    Task<Fib4ProduktDto> GetSingle(decimal Id);

    Task<List<Fib4ProduktDto>> Get(params decimal[] Ids);

    /// <summary>
    /// This Get overload filters by GID and Sparte and returns IEnumerable rather than List.
    /// </summary>
    Task<IEnumerable<Fib4ProduktDto>> Get(decimal GID, string Sparte);

    Task<List<Fib4ProduktDto>> GetAlleProdukte();

    Task<Fib4ProduktDto> Update(Fib4ProduktDto dto);

    Task<List<string>> GetSpartengruppen();

    Task<List<SpartenLookup>> GetSparten();

    Task<List<ProdukteLookup>> GetLookup();

    /// <summary>
    /// haftpflichtart is optional and defaults to null.
    /// </summary>
    Task<Fib4ProduktDto> CreateDefault(decimal gesellschaft, string sparte, decimal? haftpflichtart = null);
    Task<Dictionary<decimal, string>> GetHaftpflichtarten();
    Task DeleteFormel(decimal formelId);
}
