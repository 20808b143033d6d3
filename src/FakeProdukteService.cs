/*
 * Stands in for the product service without any database connection. Every read returns fixed
 * placeholder data built from the DTO and lookup types' Fake members, whatever arguments are
 * passed. Every write performs no storage and returns a placeholder instead of the caller's data.
 * The one delete does nothing.
 */
using BJ.Collections;
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.DB;

/// <summary>
/// Ohne DB-Verbindung verwendbar
/// </summary>
public class FakeProdukteService : IProdukteService
{
    public async Task<Fib4ProduktDto> GetSingle(decimal Id)
        => await Task.FromResult(Fib4ProduktDto.Fake);
    /// <summary>
    /// Returns a single placeholder item however many IDs are given, including none, so callers
    /// cannot count on one result per ID.
    /// </summary>
    public async Task<List<Fib4ProduktDto>> Get(params decimal[] Ids)
        => await Task.FromResult(new List<Fib4ProduktDto> { Fib4ProduktDto.Fake });
    public async Task<IEnumerable<Fib4ProduktDto>> Get(decimal GID, string Sparte)
        => await Task.FromResult(new List<Fib4ProduktDto> { Fib4ProduktDto.Fake, Fib4ProduktDto.Fake });
    public async Task<List<Fib4ProduktDto>> GetAlleProdukte()
        => await Task.FromResult(new List<Fib4ProduktDto>() { Fib4ProduktDto.Fake, Fib4ProduktDto.Fake });
    public async Task<List<ProdukteLookup>> GetLookup()
        => await Task.FromResult(new List<ProdukteLookup>() { ProdukteLookup.Fake, ProdukteLookup.Fake });
    public async Task<List<SpartenLookup>> GetSparten()
        => await Task.FromResult(new List<SpartenLookup>() { SpartenLookup.Fake, SpartenLookup.Fake });
    public async Task<List<string>> GetSpartengruppen()
        => await Task.FromResult(new List<string>() { "Sachversicherungen", "Bankprodukte" });
    /// <summary>
    /// Ignores the passed DTO and hands back the placeholder, so changes made by the caller are not
    /// echoed.
    /// </summary>
    public async Task<Fib4ProduktDto> Update(Fib4ProduktDto dto)
        => await Task.FromResult(Fib4ProduktDto.Fake);
    public async Task<Fib4ProduktDto> CreateDefault(decimal gesellschaft, string sparte, decimal? haftpflichtart = null)
        => await Task.FromResult(Fib4ProduktDto.Fake);
    /// <summary>
    /// Returns a fresh two-entry dictionary on each call, so callers may modify it freely.
    /// </summary>
    public Task<Dictionary<decimal, string>> GetHaftpflichtarten()
        => Task.FromResult(new Dictionary<decimal, string> { [0] = "Sonstige", [1] = "Privathaftpflicht" });
    /// <summary>
    /// Completes at once without effect.
    /// </summary>
    public Task DeleteFormel(decimal formelId) => Task.CompletedTask;
}
