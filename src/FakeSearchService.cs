/*
 * Implements ISearchService with no backing store. Every query method ignores its arguments and
 * completes at once with a newly constructed Suchergebnis, and UpdateLru does no work.
 */
using System.Threading.Tasks;
using Alnolin.Fib4.Shared;
using System;

namespace Alnolin.Agenta.DB
{
    public class FakeSearchService : ISearchService
    {
        public async Task<Suchergebnis> Search(string q, string cats, string subcats)
        {
            return await Task.FromResult(new Suchergebnis());
        }

        public async Task<Suchergebnis> GetTags()
        {
            return await Task.FromResult(new Suchergebnis());
        }

        public async Task<Suchergebnis> DeleteTag(string q)
        {
            return await Task.FromResult(new Suchergebnis());
        }

        public async Task<Suchergebnis> GetLru()
        {
            return await Task.FromResult(new Suchergebnis());
        }

        /// <summary>
        /// Returns an already completed task, so callers awaiting it continue synchronously, and Id
        /// and Relation are discarded.
        /// </summary>
        public Task UpdateLru(decimal Id, int Relation)
        {
            return Task.CompletedTask;
        }
    }
}
