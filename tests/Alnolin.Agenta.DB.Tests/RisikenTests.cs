/*
 * Tests RisikenService, whose Update writes inside a transaction the caller supplies. Speichern
 * opens that transaction on the shared connection, saves a profile with an optional contract id
 * and commits. The tests check how values are stored and read back, the link to a contract, the
 * refusal of fractional weights, and how PersonRisikenUerberschreiben copies one profile onto
 * persons with or without a profile.
 */
using Alnolin.Agenta.Shared;
using BJ.DB;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>RisikenService: risk profiles saved inside the caller's transaction, on a fresh stand-in database.</summary>
public sealed class RisikenTests : ServiceTest
{
    readonly RisikenService svc;

    public RisikenTests() => svc = new RisikenService(Connection);

    /// <summary>
    /// Contract id 0 links no contract. Returns the same object, whose Id the tests expect Update
    /// to have filled in.
    /// </summary>
    async Task<Risiken> Speichern(Risiken r, decimal vid = 0)
    {
        using var t = Connection.BeginTransaction();
        await svc.Update(t, r, vid);
        t.Commit();
        return r;
    }

    [Fact]
    public async Task Update_creates_a_profile_and_links_the_contract()
    {
        Connection.ExecuteNonQuery("INSERT INTO Vertraege (ID) VALUES (5)");
        // Height is given as 180 here and as 1.65 in the next test.
        var r = await Speichern(new Risiken { Raucher = true, Groesse = 180, Gewicht = 72, ErlernterBeruf = "Tischler", Hobby = 3, Kirche = true }, 5);

        var g = await svc.GetSingle(r.Id);
        // The height of 180 reads back as 1.80, while the next test's 1.65 stays 1.65.
        Assert.Equal((true, 1.80m, 72m, "Tischler", 3, true), (g!.Raucher, g.Groesse, g.Gewicht, g.ErlernterBeruf, g.Hobby, g.Kirche));
        // Unset enums read back as their 'none' values, with Ausbildung as -1, and the school
        // degree column holds NULL.
        Assert.Equal((Risiken.Schulabschluss.Keine, (Risiken.Ausbildungsart)(-1), Risiken.AbgeschlosseneAusbildung.Keinen, Risiken.SonstigeGefahren.Keiner), (g.Abschluss, g.Ausbildung, g.AbgeschAusbildung, g.SonstGefahren));
        Assert.IsType<DBNull>(Connection.ExecuteEx("SELECT Schulabschluss FROM Risiken", null));
        // Contract 5 now points at the new profile.
        Assert.Equal(r.Id, Connection.ExecuteEx("SELECT Risiken FROM Vertraege WHERE ID = 5", null));
    }

    [Fact]
    public async Task Update_without_a_contract_links_none_and_saves_a_changed_profile()
    {
        var r = await Speichern(new Risiken { Motorradfahrer = true });
        r.Motorradfahrer = false;
        r.Groesse = 1.65m;
        // Saving the same object again updates its row rather than adding one, as the count of one
        // shows.
        await Speichern(r);

        Assert.Equal(1, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Risiken", null)!);
        Assert.Equal((false, 1.65m), (svc.GetSingleSync(r.Id)!.Motorradfahrer, svc.GetSingleSync(r.Id)!.Groesse));
        // Get skips unknown ids and returns a repeated id only once.
        Assert.Single(await svc.Get(r.Id, r.Id + 1, r.Id));
        Assert.Null(await svc.GetSingle(r.Id + 1));
    }

    [Fact]
    public async Task A_weight_with_a_fraction_is_refused()
    {
        // Weight must be whole: 72.5 is refused and no profile row is written.
        var e = await Assert.ThrowsAsync<ValidationException>(() => Speichern(new Risiken { Gewicht = 72.5m }));
        Assert.Equal("Gewicht", e.Key);
        Assert.Equal(0, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Risiken", null)!);
    }

    [Fact]
    public async Task PersonRisikenUerberschreiben_copies_the_source_onto_a_new_or_existing_profile()
    {
        var quelle = await Speichern(new Risiken { Raucher = true, Fragen = true, Konfession = "ev" });
        var alt = await Speichern(new Risiken { Motorradfahrer = true });
        Connection.ExecuteNonQuery("INSERT INTO Person (ID, Risiken) VALUES (1, NULL), (2, @R)", "@R", alt.Id);

        using (var t = Connection.BeginTransaction())
        {
            // Person 1 has no profile, so a new copy is made; person 2 already has one, which is
            // overwritten and keeps its id.
            svc.PersonRisikenUerberschreiben(t, quelle.Id, 1);
            svc.PersonRisikenUerberschreiben(t, quelle.Id, 2);
            t.Commit();
        }

        decimal neu = (decimal)Connection.ExecuteEx("SELECT Risiken FROM Person WHERE ID = 1", null)!;
        Assert.NotEqual(quelle.Id, neu);
        // Both profiles now hold the source's Raucher and Konfession, and Motorradfahrer is
        // cleared on the existing one.
        foreach (var p in await svc.Get(neu, alt.Id))
            Assert.Equal((true, false, "ev"), (p.Raucher, p.Motorradfahrer, p.Konfession));
        Assert.Equal(alt.Id, Connection.ExecuteEx("SELECT Risiken FROM Person WHERE ID = 2", null));
    }
}
