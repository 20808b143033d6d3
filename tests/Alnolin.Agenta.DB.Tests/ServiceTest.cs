using BJ.DB;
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

/// <summary>The rows a contract refers to (client 7, employee 1, company 3, customer 20 with persons 21 and 22) and the contract service as the host joins it, for a user of client 7.</summary>
public abstract class VertragsTest : ServiceTest
{
    protected readonly VertragsService svc;

    protected VertragsTest()
    {
        Connection.ExecuteNonQuery("INSERT INTO Mandanten (ID, Name) VALUES (7, 'Nord'); INSERT INTO Mitarbeiter (ID, Name, Vorname) VALUES (1, 'Berater', 'Bea');"
            + "INSERT INTO Gesellschaften (ID, Name, Kurzbezeichnung) VALUES (3, 'Allsicher AG', 'ALS');"
            + "INSERT INTO Kunden (ID, Nummer, Name, Mitarbeiter) VALUES (20, '1', 'Muster', 1); INSERT INTO Person (ID, Kunden, Name, Vorname) VALUES (21, 20, 'Muster', 'Max'), (22, 20, 'Muster', 'Erika')");
        User.Current.Rollen.Add(new Rolle { T = Rolle.Typen.Mandant, M = 7 });
        svc = new VertragsService(Options, new RisikenService(Connection), Connection, User);
    }
}
