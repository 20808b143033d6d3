using System.Threading.Tasks;
using BJ.DB;
using Alnolin.Shared;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;

namespace Alnolin.Agenta.DB;

/// <summary>
/// Cached lookup returning matching record IDs for a search type.
/// </summary>
public interface ISearchCacheService
{
    /// <summary>
    /// Führt die gecachte Suche aus
    /// </summary>
    /// <param name="suchDef">Suchgattung</param>
    /// <param name="value">Wert, auf den gesucht wird</param>
    /// <param name="exact">Genaue Suche</param>
    /// <param name="maxIds">Maximal zurückzugebende IDs</param>
    Task<decimal[]> Search(string suchDef, string value, bool exact, int maxIds);
}
