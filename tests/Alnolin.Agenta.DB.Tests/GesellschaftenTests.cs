/*
 * Exercises GesellschaftenService through its public calls, using the Connection, Options and User
 * that ServiceTest provides. Each test builds a company with Neu and saves it with Update. It then
 * checks the returned DTO, reads the company back with GetSingle or Get, or queries the tables
 * directly, so the service's answers are compared with the stored rows. The cases are: numbering a
 * new company from its Tabellen row, saving changed details, the CreateDefault placeholder,
 * deletes that must name the owning company, validation that stops before any write, and rollback
 * when saving fails.
 */
using Alnolin.Agenta.Shared;
using BJ.DB;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>GesellschaftenService: companies with agency numbers and contacts, on a fresh stand-in database.</summary>
public sealed class GesellschaftenTests : ServiceTest
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own service over
    /// the connection, options and user set up by ServiceTest.
    /// </summary>
    readonly GesellschaftenService svc;

    public GesellschaftenTests() => svc = new GesellschaftenService(Connection, Options, User);

    /// <summary>
    /// Builds an unsaved company with Nummer "0", one agency number and one contact, none of them
    /// with an ID set; Bis of the agency number is left unset on purpose.
    /// </summary>
    static GesellschaftsDto Neu(string name) => new()
    {
        Nummer = "0",
        Name = name,
        Art = "Versicherer",
        Bafin = "5342",
        Adresse = new Adresse { Strasse = "Allee", Hausnummer = "5", Postleitzahl = "80331", Ort = "München", Landeskennzeichen = "D" },
        Agenturnummern = [new AgenturnummerDto { Nummer = "A-1", Hauptnummer = true, Von = new DateTime(2020, 1, 1), Bemerkung = "alt" }],
        Ansprechpartner = [new AnsprechpartnerDto { Name = "Frau Beispiel", Funktion = "Betreuerin", EMail = "b@example.org" }],
    };

    [Fact]
    public async Task Update_creates_a_new_company_with_its_agency_numbers_and_contacts()
    {
        // Seeds the counter row for Gesellschaften with MaxNummer 0, from which Update is expected
        // to hand out Nummer "1".
        Connection.ExecuteNonQuery("INSERT INTO Tabellen (ID, Name, MaxID, MaxNummer) VALUES (1, 'Gesellschaften', 0, 0)");
        var g = await svc.Update(Neu("Muster AG"));

        // Id 1 and Nummer "1" show that the "0" sent from Neu is replaced by a new number for a
        // new company.
        Assert.Equal((1m, "1", "Muster AG", "5342", "München"), (g.Id, g.Nummer, g.Name, g.Bafin, g.Adresse.Ort));
        var a = Assert.Single(g.Agenturnummern);
        // Bis was never set in Neu, so it comes back as DateTime.MinValue.
        Assert.Equal(("A-1", true, new DateTime(2020, 1, 1), DateTime.MinValue), (a.Nummer, a.Hauptnummer, a.Von, a.Bis));
        Assert.Equal("Frau Beispiel", Assert.Single(g.Ansprechpartner).Name);
        // The stored counter must have moved from 0 to 1, matching the number just given out.
        Assert.Equal(1m, Connection.ExecuteEx("SELECT MaxNummer FROM Tabellen WHERE Name = 'Gesellschaften'", null));
    }

    [Fact]
    public async Task Update_saves_a_changed_company_and_its_details()
    {
        // The returned DTO carries the IDs assigned on creation, so editing it and saving again
        // updates the same company and detail rows instead of adding new ones.
        var g = await svc.Update(Neu("Muster AG"));
        g.Name = "Muster Versicherung AG";
        // An empty Bafin is accepted and kept, unlike the "12a" that the validation test refuses.
        g.Bafin = "";
        g.Agenturnummern[0].Bemerkung = "neu";
        // The added contact has no ID, so this save mixes an update of the existing contact with
        // an insert.
        g.Ansprechpartner.Add(new AnsprechpartnerDto { Name = "Herr Zwei" });

        var s = await svc.Update(g);

        Assert.Equal(("Muster Versicherung AG", ""), (s.Name, s.Bafin));
        Assert.Equal("neu", Assert.Single(s.Agenturnummern).Bemerkung);
        // Order() sorts the names, so the test does not depend on the order in which contacts are
        // read back.
        Assert.Equal(["Frau Beispiel", "Herr Zwei"], s.Ansprechpartner.Select(p => p.Name).Order());
    }

    [Fact]
    public async Task CreateDefault_stores_a_placeholder_company_and_Get_reads_several()
    {
        // CreateDefault runs without any counter row being seeded, yet its company still gets
        // Nummer "1".
        var d = await svc.CreateDefault();
        var g = await svc.Update(Neu("Muster AG"));

        Assert.Equal(("Neue\u00FFGesellschaft", "1"), (d.Name, d.Nummer));
        // Get takes several IDs; the unknown 99 is skipped instead of raising an error.
        Assert.Equal([d.Id, g.Id], (await svc.Get(d.Id, g.Id, 99)).Select(x => x.Id).Order());
        // GetSingle returns null for an ID that has no row.
        Assert.Null(await svc.GetSingle(99));
    }

    [Fact]
    public async Task Deleting_an_agency_number_or_contact_needs_its_own_company()
    {
        var g = await svc.Update(Neu("Muster AG"));
        // The detail IDs come from the Update result, which fills them in after inserting.
        decimal agentur = g.Agenturnummern[0].ID, asp = g.Ansprechpartner[0].ID;

        // With the wrong company ID, g.Id + 1, both deletes must remove nothing and must not
        // throw; the next assertion checks the agency number list.
        await svc.DeleteAgenturnummer(g.Id + 1, agentur);
        await svc.DeleteAnsprechpartner(g.Id + 1, asp);
        Assert.Single((await svc.GetSingle(g.Id)).Agenturnummern);

        await svc.DeleteAgenturnummer(g.Id, agentur);
        await svc.DeleteAnsprechpartner(g.Id, asp);
        // With the matching company both detail rows are removed, and the lists come back empty
        // rather than null.
        var s = await svc.GetSingle(g.Id);
        Assert.Empty(s.Agenturnummern);
        Assert.Empty(s.Ansprechpartner);
    }

    [Fact]
    public async Task Invalid_input_is_refused_before_anything_is_written()
    {
        // Each invalid company is refused with a ValidationException whose Key names the offending
        // member: a Bafin containing a letter, a Name of 51 characters, and an agency number's Bis
        // in 1700.
        var bafin = Neu("Muster AG");
        bafin.Bafin = "12a";
        Assert.Equal("Bafin", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(bafin))).Key);

        var lang = Neu(new string('x', 51));
        Assert.Equal("Name", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(lang))).Key);

        var datum = Neu("Muster AG");
        datum.Agenturnummern[0].Bis = new DateTime(1700, 1, 1);
        // For a member of a detail list, the Key also carries the list name and index.
        Assert.Equal("Agenturnummern[0].Bis", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(datum))).Key);

        // No company row exists afterwards, so every refusal happened before an insert.
        Assert.Equal(0, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Gesellschaften", null)!);
    }

    [Fact]
    public async Task A_save_with_a_non_numeric_number_is_rolled_back()
    {
        // A non-numeric Nummer gets past validation but makes the save itself fail.
        var g = await svc.Update(Neu("Muster AG"));
        g.Nummer = "G-1";
        g.Name = "Anders";

        // ThrowsAsync<Exception> demands exactly that type, so a ValidationException or any
        // derived exception would fail this test.
        var e = await Assert.ThrowsAsync<Exception>(() => svc.Update(g));

        Assert.Equal("Die Gesellschaft konnte nicht gespeichert werden!", e.Message);
        // The name change sent in the same save was not kept, so the whole save was rolled back.
        Assert.Equal("Muster AG", (await svc.GetSingle(g.Id)).Name);
    }
}
