/*
 * Exercises the setup services: simple lookup lists, hobbies, offices, commission percentage rows
 * and billing runs. Each test builds its service straight on the shared open connection, the
 * options and the test user from ServiceTest, so every test starts on an empty database. The
 * assertions fix four things: how an update merges with what is already stored, which Tabellen
 * counter a save moves, the message a failed save raises, and how the user's roles limit what is
 * listed.
 */
using BJ.DB;
using Alnolin.Agenta.Abrechnung;
using Alnolin.Agenta.Shared;
using Alnolin.Shared;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>Setup lists, offices, percentage tables and billing runs.</summary>
public class SetupTests : ServiceTest
{
    [Fact]
    public void Each_setup_list_keeps_what_it_had_and_adds_the_new_entries()
    {
        var s = new SetupService(Connection, Options, User);
        // Pairs each list's getter with its updater so the eight lists go through one identical
        // set of checks in the loop below.
        var lists = new (Func<List<string>> Get, Func<List<string>, List<string>> Update)[]
        {
            (s.GetKundenstatus, s.UpdateKundenstatus), (s.GetZusaetze, s.UpdateZusaetze),
            (s.GetMitarbeiterstatus, s.UpdateMitarbeiterstatus), (s.GetRabattvereine, s.UpdateRabattvereine),
            (s.GetBetriebsarten, s.UpdateBetriebsarten), (s.GetBeruflicheGefahren, s.UpdateBeruflicheGefahren),
            (s.GetFehlzeitenArten, s.UpdateFehlzeitenArten), (s.GetRechtsformen, s.UpdateRechtsformen),
        };
        foreach (var (get, update) in lists)
        {
            // Sending C, B, C stores and returns B and C. The duplicate C collapses to one entry
            // and the result comes back sorted.
            Assert.Equal(["B", "C"], update(["C", "B", "C"]));
            // Sending only A still returns B and C as well. An update adds the entries it is given
            // to those already stored; it never replaces them.
            Assert.Equal(["A", "B", "C"], update(["A"]));
            Assert.Equal(["A", "B", "C"], get());
        }
        // B sorts first in the returned list, yet it holds ID 2, so it was not the first row
        // written.
        Assert.Equal(2m, Connection.ExecuteEx("SELECT ID FROM Rabattvereine WHERE Name='B'", null));
        // Rows written by an update carry the signed-in user's name in Username.
        Assert.Equal("tester", Connection.ExecuteEx("SELECT Username FROM Betriebsarten WHERE Bezeichnung='A'", null));
    }

    [Fact]
    public void Hobbys_are_inserted_with_id_0_and_renamed_by_id()
    {
        var s = new SetupService(Connection, Options, User);
        // A hobby sent with the default Id of 0 is inserted, and the result hands back the Id it
        // was given.
        var golf = Assert.Single(s.UpdateHobbys([new HobbyDto { Bezeichnung = "Golf" }]));
        // Sending golf's Id with a new name renames that row, while the entry without an Id adds a
        // second hobby.
        var stored = s.UpdateHobbys([new HobbyDto { Id = golf.Id, Bezeichnung = "Tennis" }, new HobbyDto { Bezeichnung = "Angeln" }]);
        Assert.Equal(["Angeln", "Tennis"], stored.Select(h => h.Bezeichnung));
        // The result is sorted by name, so the renamed row sits at index 1 and keeps golf's Id.
        Assert.Equal(golf.Id, stored[1].Id);
        // Compares field by field so that the list from GetHobbys must match the last update's
        // result in both Id and name.
        Assert.Equal(stored, s.GetHobbys(), (a, b) => a.Id == b.Id && a.Bezeichnung == b.Bezeichnung);
    }

    [Fact]
    public async Task Offices_are_created_changed_and_loaded()
    {
        var s = new BueroService(Connection, Options, User);
        // CreateDefault stores an office with number 1 and a default name, without being passed
        // any DTO.
        var neu = await s.CreateDefault();
        Assert.Equal(("1", "Neues\u00ffBuero"), (neu.Nummer, neu.Name));
        // A DTO with no Id is inserted and receives the next number, here 2.
        var zweites = await s.Update(new BueroDto { Name = "Filiale", Adresse = new Adresse { Strasse = "Hauptstr.", Hausnummer = "2", Postleitzahl = "10115", Ort = "Berlin", Landeskennzeichen = "D" } });
        Assert.Equal("2", zweites.Nummer);
        zweites.Adresse.Ort = "Potsdam";
        zweites.Zusatz = "Hof";
        // Saving a loaded office with changed address and Zusatz updates that row in place; no
        // third office appears.
        await s.Update(zweites);
        // Id 99 does not exist, so Get returns just the two stored offices.
        var geladen = await s.Get(neu.Id, zweites.Id, 99);
        Assert.Equal(["Neues\u00ffBuero", "Filiale"], geladen.OrderBy(b => b.Id).Select(b => b.Name));
        var b = await s.GetSingle(zweites.Id);
        Assert.Equal(("Potsdam", "Hof", "Hauptstr."), (b.Adresse.Ort, b.Zusatz, b.Adresse.Strasse));
        Assert.Null(await s.GetSingle(99));
        // The Bueros counter in Tabellen stands at the largest ID handed out, 2.
        Assert.Equal(2m, Connection.ExecuteEx("SELECT MaxID FROM Tabellen WHERE Name='Bueros'", null));
    }

    [Fact]
    public async Task Percentage_rows_are_saved_listed_per_client_and_deleted()
    {
        // Employee 7 is inserted with a number so the first percentage row can read it back as
        // Nummer 700.
        Connection.ExecuteNonQuery("INSERT INTO Mitarbeiter (ID, Nummer) VALUES (7, '700')");
        var s = new ProzenteService(Connection, Options, User);
        // The first argument of Update is the client. The second row below has no employee, and
        // the third belongs to client 2.
        var mitMa = await s.Update(1, new ProzenteDto { Mitarbeiter = 7, Sparte = "LV", Prozente = 2.5m, Pauschal = true, GueltigAb = new DateTime(2024, 1, 1) });
        var ohne = await s.Update(1, new ProzenteDto { Sparte = " ", Prozente = 1 });
        await s.Update(2, new ProzenteDto { Sparte = "KV" });
        mitMa.Prozente = 3;
        // mitMa already carries its Id, so this call changes its Prozente to 3 rather than adding
        // a fourth row.
        await s.Update(1, mitMa);

        var rows = (await s.Get(1)).OrderBy(p => p.Id).ToList();
        // Get(1) lists only client 1's rows, IDs 1 and 2; client 2's row, ID 3, is left out.
        Assert.Equal([1m, 2m], rows.Select(p => p.Id));
        Assert.Equal(("700", 3m, true, "LV", new DateTime(2024, 1, 1)), (rows[0].Nummer, rows[0].Prozente, rows[0].Pauschal, rows[0].Sparte, rows[0].GueltigAb));
        // The row saved without an employee and with a blank Sparte reads back with an empty
        // number, employee 0, an empty Sparte and DateTime.MinValue for the unset GueltigBis.
        Assert.Equal(("", 0m, "", DateTime.MinValue), (rows[1].Nummer, rows[1].Mitarbeiter, rows[1].Sparte, rows[1].GueltigBis));

        await s.Delete(ohne.Id);
        Assert.Single(await s.Get(1));
        // Deleting a row does not lower the counter: MaxID stays at 3.
        Assert.Equal(3m, Connection.ExecuteEx("SELECT MaxID FROM Tabellen WHERE Name='Prozente'", null));
    }

    [Fact]
    public async Task A_failed_save_of_an_office_or_a_percentage_row_is_rolled_back_and_reported()
    {
        var buero = await new BueroService(Connection, Options, User).CreateDefault();
        buero.Adresse = null!;
        // An office with a null address cannot be saved, and the failure surfaces as a plain
        // Exception with a fixed German message.
        var ex = await Assert.ThrowsAsync<Exception>(() => new BueroService(Connection, Options, User).Update(buero));
        Assert.Equal("Das Büro konnte nicht gespeichert werden!", ex.Message);

        User.Current = null!;
        // With no signed-in user the percentage save fails the same way.
        ex = await Assert.ThrowsAsync<Exception>(() => new ProzenteService(Connection, Options, User).Update(1, new ProzenteDto()));
        Assert.Equal("Die Prozente konnten nicht gespeichert werden!", ex.Message);
        // The count of 0 shows that the failed save left no row behind.
        Assert.Equal(0, Connection.ExecuteEx("SELECT COUNT(*) FROM Prozente", null));
    }

    [Fact]
    public async Task Billing_runs_are_listed_for_the_clients_of_the_bookkeeping_role()
    {
        Connection.ExecuteNonQuery("INSERT INTO Mandanten (ID, Name) VALUES (1, 'Nord'), (2, 'Sued')");
        Connection.ExecuteNonQuery("INSERT INTO Provisionsabrechnung (Nummer, Mandanten, Datum) VALUES (1, 1, '31.01.2024'), (2, 2, '29.02.2024')");
        var s = new AbrechnungsService(Connection, Options, User);
        // The test user has no roles yet, so no billing run is listed.
        Assert.Empty(await s.GetAbrechnungen());

        User.Current.Rollen.Add(new Rolle { T = Rolle.Typen.BuchfuehrungsKraft, M = 2 });
        // The management role on client 1 does not add run 1; only client 2's run, reached through
        // the bookkeeping role, shows.
        User.Current.Rollen.Add(new Rolle { T = Rolle.Typen.GeschaeftsLeitung, M = 1 });
        var lauf = Assert.Single(await s.GetAbrechnungen());
        // The date text stored in day.month.year order reads back as the DateTime that Datum
        // expects.
        Assert.Equal((2, new DateTime(2024, 2, 29), 2m, "Sued"), (lauf.Nummer, lauf.Datum, lauf.MandantenId, lauf.Name));
        // Ausfuehren does not run the billing here; it returns a message that starts with the text
        // checked.
        Assert.StartsWith("Bitte die interaktive Abrechnungsseite verwenden.", await s.Ausfuehren([lauf]));

        User.Current = null!;
        // Without a user the list is empty, and no exception is thrown.
        Assert.Empty(await s.GetAbrechnungen());
    }
}
