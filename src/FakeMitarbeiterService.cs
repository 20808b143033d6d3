/*
 * Implements the employee service with fixed sample data and no storage, so callers can run
 * without a database. Most methods ignore their arguments and return already completed tasks
 * holding the same fake objects. Update returns the object it was given, and the delete and lookup
 * calls return empty results.
 */
using Alnolin.Fib4.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alnolin.Agenta.DB;

public class FakeMitarbeiterService : IMitarbeiterService
{
    public async Task<MitarbeiterDto> GetSingle(decimal Id)
    {
        return await Task.FromResult(MitarbeiterDto.Fake);
    }

    /// <summary>
    /// Returns one fake employee however many ids are passed, including none.
    /// </summary>
    public async Task<List<MitarbeiterDto>> Get(params decimal[] Id)
    {
        return await Task.FromResult(new List<MitarbeiterDto>() { MitarbeiterDto.Fake });
    }

    public async Task<List<BueroLookup>> GetBueros()
    {
        return await Task.FromResult(new List<BueroLookup>() { BueroLookup.Fake, BueroLookup.Fake });
    }

    public Task<List<string>> GetStatus()
    {
        // Splitting on a comma keeps the space after it, so the result is "Status 1" and " Status
        // 2".
        return Task.FromResult("Status 1, Status 2".Split(',').ToList());
    }

    public async Task<MitarbeiterDto> Update(MitarbeiterDto dto)
    {
        return await Task.FromResult(dto);
    }

    public Task<MitarbeiterLookupDto> GetLookup(decimal Id)
    {
        return Task.FromResult(new MitarbeiterLookupDto());
    }

    public async Task<List<RegisterDto>> GetRegisterBehoerden()
    {
        // Two fixed entries: the shared fake and one built with a literal id and name.
        var liste = new List<RegisterDto>() { RegisterDto.Fake, new RegisterDto() { ID = 933203, Name = "Industrie- und Handelskammer zu Neubrandenburg" } };
        return await Task.FromResult(liste);
    }

    public async Task<MitarbeiterDto> CreateDefault(decimal? mandant)
    {
        return await Task.FromResult(MitarbeiterDto.Fake);
    }

    public List<decimal> GetAnlageMandanten()
    {
        return new List<decimal>();
    }

    public Task<List<MitarbeiterProvisionDto>> GetProvisionen(decimal mitarbeiterId)
    {
        return Task.FromResult(new List<MitarbeiterProvisionDto>());
    }

    /// <summary>
    /// Completes without removing anything.
    /// </summary>
    public Task DeleteDetail(decimal mitarbeiterId, string detail, decimal detailId)
    {
        return Task.CompletedTask;
    }
}
