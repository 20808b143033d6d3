using System.Data.Common;
using Alnolin.Shared;
using Microsoft.Extensions.Options;
using SqlServerStandIn;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>A fresh database of the SQL Server stand-in, an open connection on it and a signed-in user, as a host hands them to the services.</summary>
public abstract class ServiceTest : IDisposable
{
    protected readonly StandInDatabase Db = StandInDatabase.Create();
    protected readonly DbConnection Connection;
    protected readonly TestUser User = new();
    protected static IOptions<RepOptions> Options => Microsoft.Extensions.Options.Options.Create(new RepOptions());

    protected ServiceTest() => Connection = Db.OpenConnection();

    public void Dispose()
    {
        Connection.Dispose();
        Db.Dispose();
    }
}

/// <summary>The host's signed-in user: employee 1 with the roles the test gives it; Current null is nobody.</summary>
public class TestUser : IUserService
{
    public GenericUser Current { get; set; } = new() { MAID = 1, Username = "tester" };

    public decimal[] GetRollenMandanten(Rolle.Typen typ)
        => Current.Rollen.Where(r => r.T == typ && r.M.HasValue).Select(r => r.M!.Value).ToArray();
}
