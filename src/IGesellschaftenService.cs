/*
 * Contract for GesellschaftsDto records: loading, saving, creating a default, and removing child
 * entries.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB;

public interface IGesellschaftenService
{
    Task<GesellschaftsDto> GetSingle(decimal Id);
    Task<List<GesellschaftsDto>> Get(params decimal[] IDs);
    Task<GesellschaftsDto> Update(GesellschaftsDto dto);
    Task<GesellschaftsDto> CreateDefault();
    /// <summary>
    /// Both delete methods take the parent gesellschaftId alongside the child id.
    /// </summary>
    Task DeleteAgenturnummer(decimal gesellschaftId, decimal id);
    Task DeleteAnsprechpartner(decimal gesellschaftId, decimal id);
}
