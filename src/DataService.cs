/*
 * Generic base for services that load DTOs by decimal ID, plus the options class that ApiService
 * reads.
 */
using Alnolin.Agenta.Shared;
using Alnolin.Shared;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Alnolin.Agenta.DB
{
  public abstract class DataService<T> : ApiService, IDataService
    where T : AgentaDto
  {
    public abstract Task<List<T>> Get(params decimal[] ids);

    protected DataService(IDbConnection Connection, IOptions<RepOptions> options, IUserService usvc) : base(Connection, options, usvc)
    {
    }

    /// <summary>
    /// Returns the same results typed as the common AgentaDto base, so IDataService callers need
    /// not know T.
    /// </summary>
    public async Task<List<AgentaDto>> GetX(params decimal[] ids)
      => (await Get(ids)).ToList<AgentaDto>();
  }
  public class RepOptions
  {
    public bool IgnoreBerecht { get; set; }
  }
}
