/*
 * Contract for Risiken records. Update and PersonRisikenUerberschreiben run inside a caller's
 * IDbTransaction, Update's VID defaults to 0, and GetSingleSync reads without a task.
 */
using System.Collections.Generic;
using System.Data;
using Alnolin.Agenta.Shared;
using System.Threading.Tasks;

namespace Alnolin.Agenta.DB;

public interface IRisikenService
{
    Task<Risiken> GetSingle(decimal Id);
    Task<List<Risiken>> Get(params decimal[] Ids);
    Task Update(IDbTransaction trans, Risiken r, decimal VID=0);
    Risiken GetSingleSync(decimal Id);
    void PersonRisikenUerberschreiben(IDbTransaction t, decimal quellRisikoID, decimal personID);
}
