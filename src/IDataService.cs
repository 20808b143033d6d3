/*
 * Contract with one method mapping any number of decimal ids to AgentaDto records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB;

public interface IDataService
{
    Task<List<AgentaDto>> GetX(params decimal[] ids);
}
