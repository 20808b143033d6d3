/*
 * Stands in for the risk service without a database. Reads return Risiken.Fake, and the list read
 * always yields three copies regardless of the IDs. Writes and the overwrite do nothing.
 */
using System.Data;
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB;

/// <summary>
/// Ohne DB-Verbindung verwendbar
/// </summary>
public class FakeRisikenService : IRisikenService
{
    public async Task<Risiken?> GetSingle(decimal Id)
        => await Task.FromResult(Risiken.Fake);
    /// <summary>
    /// Discards the passed object; the returned task only completes.
    /// </summary>
    public async Task Update(IDbTransaction trans, Risiken r, decimal VID)
        => await Task.FromResult(r);
    public async Task<List<Risiken>> Get(params decimal[] Ids)
        => await Task.FromResult(new List<Risiken> { Risiken.Fake, Risiken.Fake, Risiken.Fake });
    public Risiken? GetSingleSync(decimal Id) => Risiken.Fake;
    public void PersonRisikenUerberschreiben(IDbTransaction? t, decimal quellRisikoID, decimal personID) { }
}
