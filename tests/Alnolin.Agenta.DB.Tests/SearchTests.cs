/*
 * Tests the two ISearchService implementations, mostly as theories that run the same case against
 * both, plus SearchCacheService and the fake services. Service builds either implementation over
 * the shared connection with fresh dependent services, and SearchService2 also gets a cache and
 * the property service. Helpers create households through KundenService and a pension contract
 * through VertragsService. Most tests call Search with a term, a second string naming what to
 * search and an empty third argument, then check which records come back in All; the others check
 * tags, the recent-use list and the cache.
 */
using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Shared;
using Alnolin.Fib4.Shared;
using BJ.DB;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>The global search (SearchService: 1, SearchService2: 2) with its tags, recent-use list and cache.</summary>
public class SearchTests : ServiceTest
{
    /// <summary>
    /// Returns a new KundenService on each read, and all of them share Connection, so data written
    /// through one is seen by the next.
    /// </summary>
    KundenService Ks => new(Connection, Options, new RisikenService(Connection), User);

    /// <summary>
    /// impl 1 gives SearchService, and any other value gives SearchService2.
    /// </summary>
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

    /// <summary>
    /// Adds one customer person per first name to a default household, all with the same last name
    /// and birth date, saves it and returns the household id.
    /// </summary>
    async Task<decimal> Haushalt(string vorname, string name, params string[] weitere)
    {
        var h = await Ks.CreateDefaultHaushalt();
        foreach (var v in weitere.Prepend(vorname))
            h.Personen.Add(new Fib4PersonenDto { Art = Personenarten.Kunde, Vorname = v, Name = name, Geburtsdatum = new DateTime(1980, 5, 1) });
        return (await Ks.Update(h)).Id;
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task Search_finds_a_household_once_by_the_last_name_of_its_persons(int impl)
    {
        decimal id = await Haushalt("Erika", "Musterfrau", "Max");
        await Haushalt("Hans", "Anders");

        // The lower-case term still finds 'Musterfrau', and the household appears once although
        // two of its persons carry that name.
        var erg = await Service(impl).Search("musterfrau", "4", "");

        var k = Assert.IsType<HaushaltsDto>(Assert.Single(erg.All));
        Assert.Equal(id, k.Id);
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task GetTags_gives_the_shared_tags_and_the_users_own(int impl)
    {
        // Tags without an employee are shared. The user is employee 1, so employee 2's '#fremd' is
        // left out.
        Connection.ExecuteNonQuery("INSERT INTO Suchtags (Tag, Query, Mitarbeiter) VALUES ('#alle', 'A%', NULL), ('#meine', 'M%', 1), ('#fremd', 'F%', 2)");

        var erg = await Service(impl).GetTags();

        Assert.Equal(new Dictionary<string, string> { ["#alle"] = "A%", ["#meine"] = "M%" }, erg.Tags);
    }

    [Fact]
    public async Task TagToQuery_gives_the_query_of_the_users_saved_tag_and_empty_for_an_unknown_one()
    {
        Connection.ExecuteNonQuery("INSERT INTO Suchtags (Tag, Query, Mitarbeiter) VALUES ('#kfz', 'KFZ%', 1)");
        var s = (SearchService)Service(1);

        // The tag is passed without '#' and still matches the saved '#kfz'; an unknown tag gives
        // an empty string, not null.
        Assert.Equal("KFZ%", await s.TagToQuery("kfz"));
        Assert.Equal("", await s.TagToQuery("fremd"));
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task DeleteTag_deletes_the_users_own_tag_and_reports_an_unknown_one_as_deleted(int impl)
    {
        Connection.ExecuteNonQuery("INSERT INTO Suchtags (Tag, Query, Mitarbeiter) VALUES ('#meine', 'M%', 1), ('#alle', 'A%', NULL)");
        var s = Service(impl);

        // The message is the same whether or not a row was deleted.
        Assert.Equal("Tag '#meine' für MAID: 1 gelöscht.", (await s.DeleteTag("#meine")).SystemNachricht);
        Assert.Equal("Tag '#gibtsnicht' für MAID: 1 gelöscht.", (await s.DeleteTag("#gibtsnicht")).SystemNachricht);
        // A shared tag stays in place when the user tries to delete it.
        await s.DeleteTag("#alle");

        Assert.Equal(["#alle"], Connection.ExecuteList<string>("SELECT Tag FROM Suchtags"));
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task UpdateLru_records_a_use_that_GetLru_loads_once(int impl)
    {
        decimal id = await Haushalt("Erika", "Musterfrau");
        var s = Service(impl);

        // Each call adds a row, so two uses are recorded, yet GetLru returns the household only
        // once.
        await s.UpdateLru(id, 0);
        await s.UpdateLru(id, 0);

        Assert.Equal(2, Convert.ToInt32(Connection.ExecuteEx("SELECT COUNT(*) FROM LRU WHERE Mitarbeiter = 1 AND Relation = 0", null)));
        Assert.Equal(id, Assert.IsType<HaushaltsDto>(Assert.Single((await s.GetLru()).All)).Id);
    }

    /// <summary>Customer 20 (main person Max 21, Erika 22) with a pension contract (1, "AB-12/3", insured Max, beneficiary Erika).</summary>
    async Task<VertragsDto> Vertrag()
    {
        // Seeds client 7, company 3, employee 1, product 12, and customer 20 with persons 21 and
        // 22. The client-7 role is then added to the user's existing roles before the contract is
        // saved.
        Connection.ExecuteNonQuery("INSERT INTO Mandanten (ID, Name) VALUES (7, 'Nord'); INSERT INTO Gesellschaften (ID, Name) VALUES (3, 'Allsicher AG'); INSERT INTO Mitarbeiter (ID, Name) VALUES (1, 'Berater');"
            + "INSERT INTO Produkte (ID, Sparte, Langbezeichnung, Gesellschaften) VALUES (12, 'RV', 'Rente Plus', 3);"
            + "INSERT INTO Kunden (ID, Nummer, Name, Person, Typ, Mitarbeiter) VALUES (20, '1', 'Muster', 21, 1, 1); INSERT INTO Person (ID, Kunden, Name, Vorname) VALUES (21, 20, 'Muster', 'Max'), (22, 20, 'Muster', 'Erika')");
        User.Current.Rollen.Add(new Rolle { T = Rolle.Typen.Mandant, M = 7 });
        var rv = new RVDto { VertraegeKID = 20, VNID = 21, VP = 21, BeguenstigtTod = 22, ProduktID = 12, GesellschaftsId = 3, AV1ID = 1, Policenummer = "AB-12/3",
            Antragsdatum = new DateTime(2024, 12, 1), Beginndatum = new DateTime(2025, 1, 1), EndeDatum = new DateTime(2035, 1, 1), Zahlweise = Zahlweisen.Monatlich, Vertragsstatus = VertragsstatusDto.Vertragsstatus.Antrag };
        return await new VertragsService(Options, new RisikenService(Connection), Connection, User).Update(rv);
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task Search_finds_a_contract_by_its_policy_number(int impl)
    {
        var v = await Vertrag();

        var erg = await Service(impl).Search("AB-12/3", "1", "");

        Assert.Equal(v.Id, Assert.IsType<RVDto>(Assert.Single(erg.All)).Id);
        // Only SearchService2's result is checked for Personen and PersonenIdsJeKunde.
        if (impl == 2)
        {
            Assert.Equal([22m], erg.PersonenIdsJeKunde[20]);
            Assert.Equal([21m, 22m], erg.Personen.Select(p => p.ID).Order());
        }
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task Search_finds_a_contract_by_the_name_of_its_beneficiary(int impl)
    {
        var v = await Vertrag();

        // Full name of person 22, who is entered as beneficiary on death.
        var erg = await Service(impl).Search("Erika Muster", "1", "");

        Assert.Equal(v.Id, Assert.IsType<RVDto>(Assert.Single(erg.All)).Id);
    }

    [Fact]
    public async Task Search_by_policy_number_and_status_tells_contract_end_from_contract()
    {
        var v = await Vertrag();
        // The status moves from Antrag to Vertrag. The term 'vertrag' then finds the contract,
        // while 'vertragsende' does not.
        Connection.ExecuteNonQuery("UPDATE Vertragsstatus SET Status = 'Vertrag'");
        var s = Service(1);

        Assert.Equal(v.Id, Assert.IsType<RVDto>(Assert.Single((await s.Search("AB-12/3 vertrag", "1", "")).All)).Id);
        Assert.Empty((await s.Search("AB-12/3 vertragsende", "1", "")).All);
    }

    [Fact]
    public async Task Search_finds_a_product_by_the_line_of_business_GFV_or_FIZ2_with_the_insurers_code_or_number()
    {
        Connection.ExecuteNonQuery("INSERT INTO Gesellschaften (ID, Name, Kurzbezeichnung, Nummer) VALUES (3, 'Allsicher AG', 'ABC', '12');"
            + "INSERT INTO Produkte (ID, Sparte, Langbezeichnung, Gesellschaften) VALUES (12, 'GFV', 'Gefahr', 3), (13, 'FIZ2', 'Fonds', 3)");
        var s = Service(1);

        // A product is found by its line code plus either the company's short name or its company
        // number.
        Assert.Equal(12m, Assert.IsType<Fib4ProduktDto>(Assert.Single((await s.Search("GFV ABC", "64", "")).All)).Id);
        Assert.Equal(13m, Assert.IsType<Fib4ProduktDto>(Assert.Single((await s.Search("FIZ2 12", "64", "")).All)).Id);
    }

    [Fact]
    public async Task Search_finds_staff_by_first_name_last_name_and_status()
    {
        Connection.ExecuteNonQuery("INSERT INTO Mitarbeiter (ID, Name, Vorname, Status) VALUES (5, 'Meier', 'Hans', 'aktiv'), (6, 'Meier', 'Hans', 'passiv')");

        // The status word 'aktiv' leaves out the passive employee who has the same name.
        Assert.Equal(5m, Assert.IsType<MitarbeiterDto>(Assert.Single((await Service(1).Search("Hans Meier aktiv", "2", "")).All)).Id);
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task Search_finds_a_company_by_its_own_name(int impl)
    {
        // A company made from the default and renamed is then found by its new name.
        var f = (Fib4FirmenDto)await Ks.CreateDefaultFirma();
        f.Name = "Weberwerk";
        f = (Fib4FirmenDto)await Ks.Update(f);

        Assert.Equal(f.Id, Assert.IsType<Fib4FirmenDto>(Assert.Single((await Service(impl).Search("Weberwerk", "8", "")).All)).Id);
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task Search_gives_nothing_for_a_term_no_pattern_takes_or_no_record_matches(int impl)
    {
        await Haushalt("Erika", "Musterfrau");
        var s = Service(impl);

        // A term of just '!' returns nothing rather than failing.
        Assert.Empty((await s.Search("!", "4", "")).All);
        Assert.Empty((await s.Search("Niemand", "4", "")).All);
    }

    [Theory, InlineData(1), InlineData(2)]
    public async Task Search_leaves_out_records_the_user_may_not_read(int impl)
    {
        await Haushalt("Erika", "Musterfrau");
        // Without a current user, no household comes back.
        User.Current = null!;

        Assert.Empty((await Service(impl).Search("Musterfrau", "4", "")).All);
    }

    [Fact]
    public async Task The_cache_built_by_Run_finds_an_exact_term_also_with_umlauts_and_serves_no_other()
    {
        decimal id = await Haushalt("Erika", "Musterfrau");
        decimal mueller = await Haushalt("Jörg", "Müller");
        var cache = new SearchCacheService(Db);
        using var cts = new CancellationTokenSource();
        // Run fills the cache in the background. The loop polls up to 100 times at 50 ms until
        // Search stops returning null.
        var run = cache.Run(cts.Token);
        decimal[]? ids = null;
        for (int i = 0; i < 100 && ids is null; i++)
            ids = await cache.Search("KundenNachname", "musterfrau", true, 100) ?? await Task.Delay(50).ContinueWith(_ => (decimal[]?)null);

        Assert.Equal([id], ids);
        // The term with an umlaut finds the household of Müller.
        Assert.Equal([mueller], await cache.Search("KundenNachname", "Müller", true, 100));
        // A wildcard term searched as non-exact, and a field the cache does not hold, both give
        // null.
        Assert.Null(await cache.Search("KundenNachname", "Muster%", false, 100));
        Assert.Null(await cache.Search("Produktname", "musterfrau", true, 100));
        // Cancelling ends Run, and awaiting it surfaces any exception Run threw.
        cts.Cancel();
        await run;
    }

    [Fact]
    public async Task The_cache_serves_no_term_under_three_characters()
    {
        await Haushalt("Li", "Xu");
        var cache = new SearchCacheService(Db);
        using var cts = new CancellationTokenSource();
        var run = cache.Run(cts.Token);
        // Waits until a three-letter term gets an answer, or until Run ends.
        while (await cache.Search("KundenNachname", "abc", true, 100) is null && !run.IsCompleted)
            await Task.Delay(50);

        // The two-letter 'Xu' is not served, although a matching household exists.
        Assert.Null(await cache.Search("KundenNachname", "Xu", true, 100));
        cts.Cancel();
        await run;
    }

    [Fact]
    public async Task The_fakes_answer_with_their_samples()
    {
        // Fakes return fixed sample data, and the lookup fake throws for GetServiceauftraege.
        Assert.Empty((await new FakeSearchService().Search("x", "1", "")).All);
        var l = new FakeLookupService();
        Assert.Equal("Hobby 2", (await l.GetHobbys())[2]);
        Assert.Equal(2, (await l.GetKarriereplaene()).Count);
        Assert.Equal("Muster", (await l.GetMitarbeiterListe())[0].Name);
        Assert.Equal([1m, 2m, 3m], l.GetEigeneMandanten(9));
        await Assert.ThrowsAsync<NotSupportedException>(() => l.GetServiceauftraege());
    }

    [Fact]
    public async Task SearchService2_finds_a_property_by_a_wildcard_on_its_number_with_the_household_persons_and_by_its_address()
    {
        decimal kid = await Haushalt("Erika", "Musterfrau", "Max");
        // A property of the household, with an address and no owners.
        var immo = await new ImmobilienService(Connection, Options, User).Create(new ImmobilienDto { KundenID = kid, Bezeichnung = "Ferienhaus", Adresse = new Adresse { Strasse = "Seeweg", Hausnummer = "1", Postleitzahl = "18055", Ort = "Rostock", Landeskennzeichen = "D" }, Eigentuemer = [] });

        // The property id followed by '*' as a wildcard.
        var erg = await Service(2).Search(immo.Id + "*", "128", "");

        Assert.Equal(immo.Id, Assert.IsType<ImmobilienDto>(Assert.Single(erg.All)).Id);
        // Only one person is returned for the household, Max, and it is listed under the
        // household's customer id.
        var max = Assert.Single(erg.Personen);
        Assert.Equal("Max", max.Vorname);
        Assert.Equal([max.ID], erg.PersonenIdsJeKunde[kid]);
        // The address search ignores case and matches the street with the house number.
        Assert.Equal(immo.Id, Assert.IsType<ImmobilienDto>(Assert.Single((await Service(2).Search("seeweg 1", "128", "")).All)).Id);
    }
}
