using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Shared;
using Alnolin.Fib4.Shared;
using BJ.DB;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>The global search (SearchService: 1, SearchService2: 2) with its tags, recent-use list and cache.</summary>
public class SearchTests : ServiceTest
{
    KundenService Ks => new(Connection, Options, new RisikenService(Connection), User);

    ISearchService Service(int impl)
    {
        var vs = new VertragsService(Options, new RisikenService(Connection), Connection, User);
        var ms = new MitarbeiterService(Connection, Options, User);
        var ps = new ProdukteService(Connection, Options, User);
        var bs = new BueroService(Connection, Options, User);
        var gs = new GesellschaftenService(Connection, Options, User);
        return impl == 1
            ? new SearchService(Connection, Options, vs, Ks, ms, ps, bs, gs, User)
            : new SearchService2(Connection, Options, vs, Ks, ms, ps, bs, gs, User, new SearchCacheService(Db), new ImmobilienService(Connection, Options, User));
    }

    async Task<decimal> Haushalt(string vorname, string name)
    {
        var h = await Ks.CreateDefaultHaushalt();
        h.Personen.Add(new Fib4PersonenDto { Art = Personenarten.Kunde, Vorname = vorname, Name = name, Geburtsdatum = new DateTime(1980, 5, 1) });
        return (await Ks.Update(h)).Id;
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task Search_finds_a_household_by_the_last_name_of_its_person(int impl)
    {
        decimal id = await Haushalt("Erika", "Musterfrau");
        await Haushalt("Hans", "Anders");

        var erg = await Service(impl).Search("musterfrau", "4", "");

        var k = Assert.IsType<HaushaltsDto>(Assert.Single(erg.All));
        Assert.Equal(id, k.Id);
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task GetTags_gives_the_shared_tags_and_the_users_own(int impl)
    {
        Connection.ExecuteNonQuery("INSERT INTO Suchtags (Tag, Query, Mitarbeiter) VALUES ('#alle', 'A%', NULL), ('#meine', 'M%', 1), ('#fremd', 'F%', 2)");

        var erg = await Service(impl).GetTags();

        Assert.Equal(new Dictionary<string, string> { ["#alle"] = "A%", ["#meine"] = "M%" }, erg.Tags);
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task DeleteTag_deletes_the_users_own_tag_and_reports_an_unknown_one_as_deleted(int impl)
    {
        Connection.ExecuteNonQuery("INSERT INTO Suchtags (Tag, Query, Mitarbeiter) VALUES ('#meine', 'M%', 1), ('#alle', 'A%', NULL)");
        var s = Service(impl);

        Assert.Equal("Tag '#meine' für MAID: 1 gelöscht.", (await s.DeleteTag("#meine")).SystemNachricht);
        Assert.Equal("Tag '#gibtsnicht' für MAID: 1 gelöscht.", (await s.DeleteTag("#gibtsnicht")).SystemNachricht);
        await s.DeleteTag("#alle");

        Assert.Equal(["#alle"], Connection.ExecuteList<string>("SELECT Tag FROM Suchtags"));
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task UpdateLru_records_a_use_that_GetLru_loads_once(int impl)
    {
        decimal id = await Haushalt("Erika", "Musterfrau");
        var s = Service(impl);

        await s.UpdateLru(id, 0);
        await s.UpdateLru(id, 0);

        Assert.Equal(2, Convert.ToInt32(Connection.ExecuteEx("SELECT COUNT(*) FROM LRU WHERE Mitarbeiter = 1 AND Relation = 0", null)));
        Assert.Equal(id, Assert.IsType<HaushaltsDto>(Assert.Single((await s.GetLru()).All)).Id);
    }
}
