/*
 * Contract for ProzenteDto entries listed and saved per MandantenID but deleted by Id alone.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Alnolin.Shared;

namespace Alnolin.Agenta.DB;

public interface IProzenteService
{
    Task<IEnumerable<ProzenteDto>> Get(decimal MandantenID);
    Task<ProzenteDto> Update(decimal MandantenID, ProzenteDto dto);
    Task Delete(decimal Id);
}
