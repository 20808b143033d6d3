/*
 * Contract for ImmobilienDto records, with separate Update and Create, a lookup by customer, and
 * removal of an owner.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB;

public interface IImmobilienService
{
    /// <summary>
    /// Immobilien are keyed by int, while customers and persons are identified by decimal.
    /// </summary>
    Task<ImmobilienDto> GetSingle(int Id);

    Task<List<ImmobilienDto>> Get(params int[] Ids);

    Task<List<ImmobilienDto>> GetImmoKunden(decimal kid);

    Task<ImmobilienDto> Update(ImmobilienDto dto);

    Task<ImmobilienDto> Create(ImmobilienDto dto);

    Task<decimal?> DeleteEigentuemer(int immobilienId, decimal personenId);
}
