/*
 * Exercises ImmobilienService on a customer's properties: creating and updating a property with
 * its address and its owners, reading properties back, removing an owner, and the checks and
 * rights around these calls. Owners are a map from person ID to share. The constructor seeds the
 * customers and persons that the owner and customer checks are tested against. Results are judged
 * by the returned DTOs and by counting ImmoAnlagen rows.
 */
using System.Security;
using Alnolin.Agenta.Shared;
using BJ.DB;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>ImmobilienService: properties of a customer and their owners' shares, with its checks and rights, on a fresh stand-in database.</summary>
public sealed class ImmobilienTests : ServiceTest
{
    readonly ImmobilienService svc;

    public ImmobilienTests()
    {
        svc = new ImmobilienService(Connection, Options, User);
        // Customers 10 and 20 exist, while 30 does not, which the KundenID refusals rely on.
        Connection.ExecuteNonQuery("INSERT INTO Kunden (ID, Nummer) VALUES (10, '10'), (20, '20')");
        // Persons 1 and 2 belong to customer 10 and person 3 to no customer; pairing person 1 with
        // person 3 as owners is refused.
        Connection.ExecuteNonQuery("INSERT INTO Person (ID, Kunden) VALUES (1, 10), (2, 10), (3, NULL)");
    }

    /// <summary>
    /// Eigentuemer maps a person ID to that person's share; with no argument, the two persons of
    /// customer 10 get 50 each.
    /// </summary>
    static ImmobilienDto Neu(Dictionary<decimal, decimal>? eigentuemer = null) => new()
    {
        KundenID = 10,
        Bezeichnung = "Ferienhaus",
        Adresse = new Adresse { Strasse = "Dünenweg", Hausnummer = "2", Postleitzahl = "18225", Ort = "Kühlungsborn", Landeskennzeichen = "D" },
        Eigentuemer = eigentuemer ?? new() { [1] = 50, [2] = 50 },
    };

    [Fact]
    public async Task Create_stores_a_property_with_its_owners()
    {
        var i = await svc.Create(Neu());

        Assert.Equal((10m, "Ferienhaus", "Kühlungsborn"), (i.KundenID, i.Bezeichnung, i.Adresse!.Ort));
        // The owners come back exactly as sent, keyed by person ID.
        Assert.Equal(new Dictionary<decimal, decimal> { [1] = 50, [2] = 50 }, i.Eigentuemer);
    }

    [Fact]
    public async Task Update_changes_the_address_and_adds_or_changes_owners()
    {
        // Starting with person 1 as the only owner lets this update both change an existing share
        // (100 to 60) and add a new owner (person 2 with 40).
        var i = await svc.Create(Neu(new() { [1] = 100 }));
        i.Adresse!.Ort = "Rostock";
        i.Eigentuemer = new() { [1] = 60, [2] = 40 };

        var s = await svc.Update(i);

        Assert.Equal("Rostock", s.Adresse!.Ort);
        Assert.Equal(new Dictionary<decimal, decimal> { [1] = 60, [2] = 40 }, s.Eigentuemer);
    }

    [Fact]
    public async Task Get_and_GetImmoKunden_read_the_properties_of_customers()
    {
        var a = await svc.Create(Neu());
        var b = await svc.Create(Neu());

        // Passing a.Id twice plus the unknown 99 still yields just the two properties, so
        // duplicates and missing IDs produce no extra entries.
        Assert.Equal([a.Id, b.Id], (await svc.Get(a.Id, b.Id, a.Id, 99)).Select(i => i.Id).Order());
        // GetImmoKunden lists the properties of one customer; customer 20 has none.
        Assert.Equal(2, (await svc.GetImmoKunden(10)).Count);
        Assert.Empty(await svc.GetImmoKunden(20));
        // Get with no IDs at all returns an empty list.
        Assert.Empty(await svc.Get());
    }

    [Fact]
    public async Task DeleteEigentuemer_returns_the_removed_owner_or_null()
    {
        var i = await svc.Create(Neu());

        // Removing person 2 returns that person's ID; a second attempt finds no owner and returns
        // null instead of throwing.
        Assert.Equal(2m, await svc.DeleteEigentuemer(i.Id, 2));
        Assert.Null(await svc.DeleteEigentuemer(i.Id, 2));
        // Only person 1 remains, with a share of 50.
        Assert.Equal([1m], (await svc.GetSingle(i.Id))!.Eigentuemer!.Keys);
    }

    [Fact]
    public async Task Invalid_properties_and_owners_are_refused_and_nothing_is_kept()
    {
        // Runs a call that must fail validation and returns the Key of the ValidationException.
        async Task<string> Key(Func<Task> job) => (await Assert.ThrowsAsync<ValidationException>(job)).Key;

        // Refused under Eigentuemer: a share of 100.01, a share with three decimals, an owner who
        // is not a person of the customer, and the unknown person 99.
        Assert.Equal("Eigentuemer", await Key(() => svc.Create(Neu(new() { [1] = 100.01m }))));
        Assert.Equal("Eigentuemer", await Key(() => svc.Create(Neu(new() { [1] = 33.333m }))));
        Assert.Equal("Eigentuemer", await Key(() => svc.Create(Neu(new() { [1] = 50, [3] = 50 }))));
        Assert.Equal("Eigentuemer", await Key(() => svc.Create(Neu(new() { [99] = 50 }))));
        // A missing Adresse, the non-existent customer 30, and an Id already set on Create are
        // each refused under their own key.
        Assert.Equal("Adresse", await Key(() => svc.Create(new ImmobilienDto { KundenID = 10, Eigentuemer = [] })));
        Assert.Equal("KundenID", await Key(() => svc.Create(new ImmobilienDto { KundenID = 30, Adresse = new(), Eigentuemer = [] })));
        Assert.Equal("Id", await Key(() => svc.Create(new ImmobilienDto { Id = 5, KundenID = 10, Adresse = new(), Eigentuemer = [] })));
        // None of the refused creates left a property row.
        Assert.Equal(0, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM ImmoAnlagen", null)!);

        var i = await svc.Create(Neu());
        // An existing property cannot be moved to customer 20, and an Update for an Id with no
        // property is refused under Id.
        i.KundenID = 20;
        Assert.Equal("KundenID", await Key(() => svc.Update(i)));
        Assert.Equal("Id", await Key(() => svc.Update(new ImmobilienDto { Id = i.Id + 1, KundenID = 10, Adresse = new(), Eigentuemer = [] })));
    }

    [Fact]
    public async Task Without_a_signed_in_employee_nothing_is_read_or_changed()
    {
        var i = await svc.Create(Neu());
        // With no signed-in user, reads return empty results, while each write throws
        // SecurityException.
        User.Current = null!;

        Assert.Empty(await svc.Get(i.Id));
        Assert.Empty(await svc.GetImmoKunden(10));
        await Assert.ThrowsAsync<SecurityException>(() => svc.Create(Neu()));
        await Assert.ThrowsAsync<SecurityException>(() => svc.Update(i));
        await Assert.ThrowsAsync<SecurityException>(() => svc.DeleteEigentuemer(i.Id, 1));
        // Only the property created before the user was cleared exists, so the refused Create
        // wrote nothing.
        Assert.Equal(1, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM ImmoAnlagen", null)!);
    }
}
