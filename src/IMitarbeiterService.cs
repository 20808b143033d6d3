using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Alnolin.Agenta.Shared;
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.DB;

/// <summary>
/// Contract for MitarbeiterDto records, with lookups for status, offices, register authorities,
/// provisions and mandants. It also covers creating a default and removing details by name and id.
/// </summary>
public interface IMitarbeiterService
{
    Task<MitarbeiterDto> GetSingle(decimal Id);

    Task<List<MitarbeiterDto>> Get(params decimal[] Ids);

    Task<MitarbeiterDto> Update(MitarbeiterDto dto);

    Task<List<string>> GetStatus();

    Task<List<BueroLookup>> GetBueros();
    Task<MitarbeiterLookupDto> GetLookup(decimal Id);
    Task<List<RegisterDto>> GetRegisterBehoerden();
    /// <summary>
    /// The mandant may be null.
    /// </summary>
    Task<MitarbeiterDto> CreateDefault(decimal? mandant);
    
    /// <summary>
    /// Synchronous, unlike every other member of this interface.
    /// </summary>
    List<decimal> GetAnlageMandanten();

    Task<List<MitarbeiterProvisionDto>> GetProvisionen(decimal mitarbeiterId);
    Task DeleteDetail(decimal mitarbeiterId, string detail, decimal detailId);
}
