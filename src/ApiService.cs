/*
 * Base class for the database services: it holds the connection, the user service and the options,
 * and resolves record permissions for a staff member.
 */
using Alnolin.DBSpecial.Domain.Helper;
using Alnolin.DBSpecial.Helper;
using Alnolin.Shared;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Security;

namespace Alnolin.Agenta.DB
{
  public abstract class ApiService
  {
    public ApiService(IDbConnection Connection, IOptions<RepOptions> options, IUserService usvc)
    {
      this.options = options.Value;
      // The connection is stored as a DbConnection so that derived classes can use its async
      // members; a connection of any other type fails this cast.
      this.Connection = (DbConnection)Connection;
      this.usvc = usvc;
    }
    private readonly RepOptions options;
    protected readonly DbConnection Connection;
    protected readonly IUserService usvc;
    /// <summary>
    /// int.MaxValue cast to the flags type, which sets all 31 low bits.
    /// </summary>
    private const Berechtigungen ALLE_BERECHT = (Berechtigungen)int.MaxValue;

    /// <summary>
    /// Order matters here. The IgnoreBerecht guard throws unless a debugger is attached or the code
    /// runs on one named machine. After that, a null MitarbeiterId maps every ID to None, and only
    /// then does IgnoreBerecht grant all bits. Distinct merges duplicate IDs, so {5,5,7} gives two
    /// entries.
    /// </summary>
    protected Dictionary<decimal, Berechtigungen> GetBerechtigungen(decimal? MitarbeiterId, string Entitaet, params decimal[] IDs)
    {
      if (!Debugger.IsAttached && options.IgnoreBerecht && !System.Environment.MachineName.Equals("devpc.example", System.StringComparison.InvariantCultureIgnoreCase))
        throw new SecurityException("!Debugger.IsAttached && options.IgnoreBerecht && !Environment.MachineName.Equals(\"devpc.example\", StringComparison.InvariantCultureIgnoreCase)");
      if (!MitarbeiterId.HasValue)
        return IDs.Distinct().ToDictionary(d => d, d => Berechtigungen.None);
      if (options.IgnoreBerecht)
        return IDs.Distinct().ToDictionary(d => d,d => ALLE_BERECHT);
      return AgentaHelper.GetBerechtigungen(MitarbeiterId.Value, Entitaet, IDs);
    }
  }
}
