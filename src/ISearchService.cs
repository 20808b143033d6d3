/*
 * Contract returning Suchergebnis for queries filtered by category strings, for listing and
 * deleting tags, and for reading the Lru list that UpdateLru records into.
 */
using System.Threading.Tasks;
using BJ.DB;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;

namespace Alnolin.Agenta.DB;

public interface ISearchService
{
    Task<Suchergebnis> Search(string q, string cats, string subcats);
    Task<Suchergebnis> GetTags();
    Task<Suchergebnis> DeleteTag(string q);
    Task<Suchergebnis> GetLru();
    Task UpdateLru(decimal Id, int Relation);
}
