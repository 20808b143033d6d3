/*
 * Contract whose single member asynchronously provides an IDbConnection through Open.
 */
using System.Data;
using System.Threading.Tasks;
using Alnolin.Shared;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;

namespace Alnolin.Agenta.DB;

public interface IFib4ConnectionFactory
{
    Task<IDbConnection> Open();
}
