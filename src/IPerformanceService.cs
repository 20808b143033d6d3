/*
 * Contract returning KundenDto records for one decimal employee id.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Alnolin.Agenta.Performance;

namespace Alnolin.Agenta.DB;

public interface IPerformanceService
{
    Task<List<KundenDto>> GetKunden(decimal mitarbeiter);
}
