/*
 * Tests ProdukteService with a user who starts out holding the management role. The constructor
 * creates the default company and seeds two clients, three lines of business and two liability
 * types. Neu builds a motor product with two formulas and sustainability flags for both clients,
 * and the tests pass it through Update to check creation, changes, refusals and the read methods.
 * One test swaps the roles to show that sustainability is limited to the clients the user holds
 * rights for.
 */
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using BJ.DB;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>ProdukteService: products with commission formulas and per-client sustainability, on a fresh stand-in database.</summary>
public sealed class ProdukteTests : ServiceTest
{
    readonly ProdukteService svc;
    /// <summary>
    /// Id of the company created by CreateDefault; every Neu product belongs to it, and gid + 1
    /// serves as a company that does not exist.
    /// </summary>
    readonly decimal gid;

    public ProdukteTests()
    {
        // The last test narrows this role to a commission right for one client, then removes all
        // roles.
        User.Current.Rollen = [new Rolle { T = Rolle.Typen.GeschaeftsLeitung }];
        svc = new ProdukteService(Connection, Options, User);
        // A constructor cannot await, so the company creation is waited on synchronously.
        gid = new GesellschaftenService(Connection, Options, User).CreateDefault().GetAwaiter().GetResult().Id;
        Connection.ExecuteNonQuery("INSERT INTO Mandanten (ID, Nummer, Name) VALUES (1, '1', 'Nord'), (2, '2', 'Süd')");
        Connection.ExecuteNonQuery("INSERT INTO Sparten (ID, Nummer, Art, Gruppe) VALUES (1, 'PH', 'Privathaftpflicht', 'Sach'), (2, 'KFZ', 'Kraftfahrt', 'Sach'), (3, 'LV', 'Leben', 'Leben')");
        Connection.ExecuteNonQuery("INSERT INTO Haftpflichtarten (ID, Haftpflichtart) VALUES (1, 'Single'), (2, 'Familie')");
    }

    /// <summary>
    /// Valid product for the given line, KFZ by default, with liability type 1, a space-padded
    /// provision type and client 2's sustainability left null. The tests mutate single fields of
    /// it.
    /// </summary>
    Fib4ProduktDto Neu(string sparte = "KFZ") => new()
    {
        Sparte = sparte,
        Langbezeichnung = "Kasko Plus",
        Tarif = "K1",
        GesellschaftsId = gid,
        GueltigVon = new DateTime(2024, 1, 1),
        GueltigBis = new DateTime(2099, 12, 31),
        Haftpflichtart = 1,
        Formeln =
        [
            new FormelDto { Provisionsart = " EIN ", Mandant = 1, Geldeingang = 2, Beginn = new DateOnly(2024, 1, 1), Ende = new DateOnly(2030, 12, 31), Verteilungsart = 2 },
            new FormelDto { Provisionsart = "AP", Mandant = 1, Geldeingang = 2, Stornoprozente = 10, Haftungszeit = 60 },
        ],
        NachhaltigkeitJeMandant = new() { [1] = true, [2] = null },
    };

    [Fact]
    public async Task Update_creates_a_product_with_its_formulas_and_client_sustainability()
    {
        var p = await svc.Update(Neu());

        // Creation assigns number '1'. Haftpflichtart comes back null for this KFZ product even
        // though Neu sets 1.
        Assert.Equal(("1", "Kasko Plus", null, new DateTime(2099, 12, 31)), (p.Nummer, p.Langbezeichnung, p.Haftpflichtart, p.GueltigBis));
        // Sorted by ID so that index 0 is the first formula as listed in Neu.
        var f = p.Formeln!.OrderBy(x => x.ID).ToList();
        // ' EIN ' is stored trimmed, and the first formula's Geldeingang of 2 comes back as 1,
        // while the second formula keeps 2.
        Assert.Equal(("EIN", 1m, 2), (f[0].Provisionsart, f[0].Geldeingang, f[0].Verteilungsart));
        Assert.Equal(("AP", 2m, 10m, 60), (f[1].Provisionsart, f[1].Geldeingang, f[1].Stornoprozente, f[1].Haftungszeit));
        Assert.Equal(new Dictionary<decimal, bool?> { [1] = true, [2] = null }, p.NachhaltigkeitJeMandant);
    }

    [Fact]
    public async Task Update_saves_a_changed_product_formula_and_sustainability()
    {
        var p = await svc.Update(Neu());
        p.Langbezeichnung = "Kasko Premium";
        p.Formeln![0].Vorlaufzeit = 3;
        p.NachhaltigkeitJeMandant = new() { [1] = false, [2] = true };

        var s = await svc.Update(p);

        Assert.Equal("Kasko Premium", s.Langbezeichnung);
        // The changed formula is found by the ID it received on creation, so the edit updated that
        // row in place.
        Assert.Equal(3, s.Formeln!.Single(x => x.ID == p.Formeln[0].ID).Vorlaufzeit);
        Assert.Equal(new Dictionary<decimal, bool?> { [1] = false, [2] = true }, s.NachhaltigkeitJeMandant);
    }

    [Fact]
    public async Task CreateDefault_checks_company_line_and_liability_type_and_its_placeholder_stays_out_of_the_lists()
    {
        // Each refusal is a ValidationException whose Key names the field: an unknown company, an
        // unknown line number, or a liability type id that does not exist.
        Assert.Equal("Gesellschaft", (await Assert.ThrowsAsync<ValidationException>(() => svc.CreateDefault(gid + 1, "KFZ"))).Key);
        Assert.Equal("Sparte", (await Assert.ThrowsAsync<ValidationException>(() => svc.CreateDefault(gid, "XX"))).Key);
        Assert.Equal("Haftpflichtart", (await Assert.ThrowsAsync<ValidationException>(() => svc.CreateDefault(gid, "PH", 9))).Key);

        var d = await svc.CreateDefault(gid, "PH", 2);

        // The default carries the placeholder description and keeps the requested liability type
        // 2.
        Assert.Equal(("Neues\u00FFProdukt", 2m), (d.Langbezeichnung, d.Haftpflichtart));
        // The default product shows up in neither the full list, the lookup, nor the query by
        // company and line.
        Assert.Empty(await svc.GetAlleProdukte());
        Assert.Empty(await svc.GetLookup());
        Assert.Empty(await svc.Get(gid, "PH"));
    }

    [Fact]
    public async Task Products_are_read_by_ids_company_and_line_and_as_lookup()
    {
        var a = await svc.Update(Neu());
        var alt = Neu();
        // Product b has already expired, which the lookup marks with the INAKTIV suffix.
        alt.GueltigBis = new DateTime(2020, 12, 31);
        var b = await svc.Update(alt);

        Assert.Equal([a.Id, b.Id], (await svc.Get(a.Id, b.Id)).Select(x => x.Id).Order());
        Assert.Equal(2, (await svc.Get(gid, "KFZ")).Count());
        Assert.Empty(await svc.Get(gid, "LV"));
        Assert.Equal(2, (await svc.GetAlleProdukte()).Count);
        // Lookup text reads 'line: description (number)', with the numbers 1 and 2 given in
        // creation order.
        Assert.Equal(["KFZ: Kasko Plus (1)", "KFZ: Kasko Plus (2)INAKTIV"], (await svc.GetLookup()).Select(l => l.Bezeichnung).Order());
    }

    [Fact]
    public async Task Lines_of_business_groups_and_liability_types_are_listed()
    {
        Assert.Equal(["KFZ", "LV", "PH"], (await svc.GetSparten()).Select(s => s.Nummer).Order());
        Assert.Equal(["Leben", "Sach"], (await svc.GetSpartengruppen()).Order());
        Assert.Equal(new Dictionary<decimal, string> { [1] = "Single", [2] = "Familie" }, await svc.GetHaftpflichtarten());
    }

    [Fact]
    public async Task DeleteFormel_removes_one_formula()
    {
        var p = await svc.Update(Neu());
        // Removing the first formula leaves only the AP formula on the product.
        await svc.DeleteFormel(p.Formeln![0].ID);
        Assert.Equal("AP", Assert.Single((await svc.GetSingle(p.Id)).Formeln!).Provisionsart);
    }

    [Fact]
    public async Task Invalid_products_and_formulas_are_refused_and_nothing_is_kept()
    {
        // Each case changes one field of an otherwise valid Neu product, so the Key shows which
        // rule refused it.
        var nachhaltig = Neu();
        nachhaltig.Nachhaltig = true;
        Assert.Equal("Nachhaltig", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(nachhaltig))).Key);

        var mandant = Neu();
        mandant.Formeln![1].Mandant = 9;
        Assert.Equal("Mandant", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(mandant))).Key);

        var geld = Neu();
        geld.Formeln![1].Geldeingang = 0;
        Assert.Equal("Geldeingang", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(geld))).Key);

        var art = Neu();
        // A provision type of only whitespace is refused, as trimming would leave it empty.
        art.Formeln![0].Provisionsart = " ";
        Assert.Equal("Provisionsart", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(art))).Key);

        // No Produkte row remains after the four refusals, so none of them left a partly written
        // product behind.
        Assert.Equal(0, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Produkte", null)!);
    }

    [Fact]
    public async Task Sustainability_only_for_clients_with_management_or_commission_rights()
    {
        // Commission right for client 1 only, while Neu also sets client 2, so the update is
        // refused.
        User.Current.Rollen = [new Rolle { T = Rolle.Typen.ProvisionsRecht, M = 1 }];
        Assert.Equal("NachhaltigkeitJeMandant", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(Neu()))).Key);

        var p = Neu();
        // Restricted to client 1, the same product is accepted.
        p.NachhaltigkeitJeMandant = new() { [1] = true };
        Assert.Equal(new Dictionary<decimal, bool?> { [1] = true }, (await svc.Update(p)).NachhaltigkeitJeMandant);

        // With no roles left, reading the product returns no client sustainability at all.
        User.Current.Rollen = [];
        Assert.Empty((await svc.GetSingle(p.Id)).NachhaltigkeitJeMandant!);
    }
}
