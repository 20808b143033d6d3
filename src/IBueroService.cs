/*
 * Contract for BueroDto records: loading by decimal id, singly or as a list, saving one, and
 * creating a default.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB;

public interface IBueroService
{
    Task<BueroDto> GetSingle(decimal Id);
    Task<List<BueroDto>> Get(params decimal[] Ids);
    Task<BueroDto> Update(BueroDto dto);
    Task<BueroDto> CreateDefault();
}
