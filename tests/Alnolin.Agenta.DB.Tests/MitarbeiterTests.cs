/*
 * Exercises MitarbeiterService for employees. The tests cover creating and saving an employee with
 * all of its detail lists, reading employees through Get, GetSingle and GetLookup, the choice
 * lists, commission bookings, and deleting single detail rows. The constructor gives the current
 * user roles naming clients 10, 20 and 30, but inserts only clients 10 and 20. Most tests start
 * from Neu, a default employee in client 10, change it, and then compare Update's result, a later
 * read and the stored tables. Refusals are checked by exception type and by the Key or Message of
 * a ValidationException.
 */
using BJ.DB;
using Alnolin.Agenta.Shared;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using System.Security;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>Employees: loading and saving with their detail lists, the lists around them, and the rules of saving.</summary>
public class MitarbeiterTests : ServiceTest
{
    readonly MitarbeiterService s;
    /// <summary>
    /// Tag is the start date used throughout; Ende, the last day of year 9999, is used as the end
    /// of periods that are meant to run on.
    /// </summary>
    static readonly DateTime Tag = new(2020, 1, 1), Ende = new(9999, 12, 31);

    public MitarbeiterTests()
    {
        s = new MitarbeiterService(Connection, Options, User);
        // Client 30 gets a role here but never a Mandanten row, which lets the tests show that
        // such a client is still refused.
        User.Current.Rollen.Add(new Rolle { T = Rolle.Typen.MitarbeiterVerwaltung, M = 10 });
        User.Current.Rollen.Add(new Rolle { T = Rolle.Typen.KarriereVerwaltung, M = 20 });
        User.Current.Rollen.Add(new Rolle { T = Rolle.Typen.ProvisionsRecht, M = 30 });
        Connection.Execute("INSERT INTO Mandanten (ID, Nummer, Name) VALUES (10, 'M10', 'Nord'), (20, 'M20', 'Süd')");
    }

    /// <summary>
    /// Every call creates and saves another default employee in client 10; within a test, the IDs
    /// and numbers handed out start at 1.
    /// </summary>
    async Task<MitarbeiterDto> Neu() => await s.CreateDefault(10);

    [Fact]
    public async Task CreateDefault_creates_an_employee_in_an_allowed_client()
    {
        // Only clients 10 and 20 are offered for new employees, although the user also holds a
        // role naming 30.
        Assert.Equal([10m, 20m], s.GetAnlageMandanten());
        var m = await Neu();
        Assert.Equal((1m, "1", "Neuer\u00ffMitarbeiter", MitarbeiterDto.Kontotypen.Angestellter), (m.Id, m.Nummer, m.Name, m.Kontotyp));
        var mm = Assert.Single(m.Mandanten);
        // The default membership starts today and ends on Ende.
        Assert.Equal((10m, DateTime.Today, Ende), (mm.Mandant, mm.Eintritt, mm.Austritt));
        // A membership running to Ende makes the stored status Aktiv.
        Assert.Equal("Aktiv", Connection.ExecuteEx("SELECT Status FROM Mitarbeiter WHERE ID=1", null));
        // CreateDefault advanced the MaxID counter in Tabellen to the ID it gave out.
        Assert.Equal(1m, Connection.ExecuteEx("SELECT MaxID FROM Tabellen WHERE Name='Mitarbeiter'", null));
        // A second default employee, in client 20, gets the next number, "2".
        Assert.Equal("2", (await s.CreateDefault(20)).Nummer);
        // Client 30 (a role but no row), 99 (neither) and null are each refused under the key
        // Mandant.
        foreach (decimal? mandant in new decimal?[] { 30, 99, null })
            Assert.Equal("Mandant", (await Assert.ThrowsAsync<ValidationException>(() => s.CreateDefault(mandant))).Key);
        // a new employee through Update needs an allowed client too
        var fremd = new MitarbeiterDto { Adresse = new(), Mandanten = [new() { Mandant = 30, Eintritt = Tag, Austritt = Ende }] };
        Assert.Equal("Mandant", (await Assert.ThrowsAsync<ValidationException>(() => s.Update(fremd))).Key);
        // Only the two successful CreateDefault calls left rows; the four refusals wrote no
        // employee.
        Assert.Equal(2, Connection.ExecuteEx("SELECT COUNT(*) FROM Mitarbeiter", null));
    }

    [Fact]
    public async Task Update_saves_the_employee_and_each_detail_list_and_Get_loads_them()
    {
        // The Zusatz kind Sprache and career plan 5 must exist first, because a Zusatz of an
        // unknown kind is refused, as the rules test shows.
        Connection.Execute("INSERT INTO MitarbZusaetze (Art) VALUES ('Sprache')");
        Connection.Execute("INSERT INTO Karriereplan (ID, Stufe, Bezeichnung, Mandanten) VALUES (5, 2, 'Berater', 10)");
        var m = await Neu();
        m.Name = "Muster"; m.Vorname = "Erika"; m.Geschlecht = 'W'; m.Kontotyp = MitarbeiterDto.Kontotypen.Selbstraendig;
        m.Adresse = new Adresse { Strasse = "Ring", Hausnummer = "3", Postleitzahl = "17033", Ort = "Neubrandenburg", Landeskennzeichen = "D" };
        m.Geburtsdatum = new DateTime(1980, 2, 3); m.VSHHoehe = 1000000; m.VSHBeitrag = 99.95m; m.DatevNr = "D-7";
        m.Bueros.Add(new BueroDetDto { Buero = 4, Beginn = Tag, Ende = Ende });
        // BIC is a single blank and is read back as null.
        m.Konten.Add(new BankDto { IBAN = "DE02120300000000202051", BIC = " ", Bank = "DKB", Inhaber = "Erika Muster" });
        m.Kommunikation.Add(new Kommunikation { Art = "Telefon", Nummer = "0395 1" });
        m.Stufen.Add(new StufenDto { KarriereplanID = 5, Beginn = Tag, Ende = Ende, Prozent = 40, Teilen = true });
        m.Register.Add(new RegisterDto { Von = Tag, Bis = Ende, Behoerde = 7, Paragraph = "34d", Typ = 2, Nummer = "D-1" });
        m.Direktvertraege.Add(new DirektvertragsDto { Beginn = Tag, Ende = Ende, Gesellschaft = 8, Spartengruppe = "Leben", SP = true, Nummer = "A-1", Bemerkung = "direkt" });
        m.Zusaetze.Add(new ZusatzDto { Art = "Sprache", Text = "Englisch" });
        m.Fehlzeiten.Add(new FehlzeitenDto { Beginn = Tag, Ende = Tag.AddDays(5), Zeit = 5, Art = "Urlaub" });
        m.Kleinunternehmer.Add(new KleinunternehmerDto { Seit = Tag, IstKleinunternehmer = true });
        m.Zufuehrer.Add(new ZufuehrerDto { Beginn = Tag, Ende = Ende, Prozent = 10, Fuehrungskraft = 2, Zufuehrer = 3 });
        // A second membership, in client 20, is added next to the default one in client 10.
        m.Mandanten.Add(new MitarbeiterMandantenDto { Mandant = 20, Eintritt = Tag, Austritt = Ende, Abrechnen = true, Austrittsgrund = "keiner" });

        // One Update saves the employee row together with every detail list.
        var saved = await s.Update(m);
        // new rows first, each with its new ID
        Assert.Equal([20m, 10m], saved.Mandanten.Select(x => x.Mandant));
        // DetailDto is the common base of the detail rows; each of them, including the new
        // membership, must now have a nonzero ID.
        Assert.All(new DetailDto[] { saved.Bueros[0], saved.Konten[0], saved.Kommunikation[0], saved.Stufen[0], saved.Register[0], saved.Direktvertraege[0],
            saved.Zusaetze[0], saved.Fehlzeiten[0], saved.Kleinunternehmer[0], saved.Zufuehrer[0], saved.Mandanten[0] }, d => Assert.NotEqual(0m, d.ID));

        // Get skips the unknown 99, so Single finds only the saved employee.
        var g = (await s.Get(m.Id, 99)).Single();
        Assert.Equal(("Muster", "Erika", 'W', MitarbeiterDto.Kontotypen.Selbstraendig, "Neubrandenburg"), (g.Name, g.Vorname, g.Geschlecht, g.Kontotyp, g.Adresse.Ort));
        Assert.Equal((new DateTime(1980, 2, 3), 1000000m, 99.95m, "D-7"), (g.Geburtsdatum, g.VSHHoehe, g.VSHBeitrag, g.DatevNr));
        Assert.Equal((4m, "DKB", (string?)null, "0395 1"), (g.Bueros[0].Buero, g.Konten[0].Bank, g.Konten[0].BIC, g.Kommunikation[0].Nummer));
        Assert.Equal((5m, 40m, true), (g.Stufen[0].KarriereplanID, g.Stufen[0].Prozent, g.Stufen[0].Teilen));
        Assert.Equal((7m, "34d", (byte)2, "D-1"), (g.Register[0].Behoerde, g.Register[0].Paragraph, g.Register[0].Typ, g.Register[0].Nummer));
        Assert.Equal((8m, "Leben", true, "A-1"), (g.Direktvertraege[0].Gesellschaft, g.Direktvertraege[0].Spartengruppe, g.Direktvertraege[0].SP, g.Direktvertraege[0].Nummer));
        Assert.Equal(("Englisch", 5m, true), (g.Zusaetze[0].Text, g.Fehlzeiten[0].Zeit, g.Kleinunternehmer[0].IstKleinunternehmer));
        Assert.Equal((2m, 3m), (g.Zufuehrer[0].Fuehrungskraft, g.Zufuehrer[0].Zufuehrer));
        // Both memberships are read back.
        Assert.Equal(2, g.Mandanten.Count);

        // a second save updates the rows it got back, it adds none
        saved.Fehlzeiten[0].Art = "Krank";
        saved.Konten[0].Bank = "GLS";
        // Every membership now ends a year after Tag, which is expected to make the stored status
        // Ausgeschieden.
        saved.Mandanten.ForEach(x => x.Austritt = Tag.AddYears(1));
        var again = await s.Update(saved);
        // Single on each list confirms that the second save updated the returned rows instead of
        // adding copies.
        Assert.Equal(("Krank", "GLS", 2), (again.Fehlzeiten.Single().Art, again.Konten.Single().Bank, again.Mandanten.Count));
        Assert.Equal("Ausgeschieden", Connection.ExecuteEx("SELECT Status FROM Mitarbeiter WHERE ID=@ID", null, "@ID", m.Id));
        // The stored Fehlzeiten row records the user name of the current User, tester.
        Assert.Equal("tester", Connection.ExecuteEx("SELECT Username FROM Fehlzeiten", null));
    }

    [Fact]
    public async Task A_career_level_takes_the_current_percentage_of_its_plan_else_its_own()
    {
        // Plan 5 has no Prozente row; plan 6 has 55, valid over a range that covers the levels'
        // dates.
        Connection.Execute("INSERT INTO Karriereplan (ID, Stufe, Bezeichnung, Mandanten) VALUES (5, 1, 'Trainee', 10), (6, 2, 'Berater', 10)");
        Connection.Execute("INSERT INTO Prozente (ID, Stufe, Prozent, GueltigAb, GueltigBis) VALUES (1, 6, 55, '20000101', '99991231')");
        var m = await Neu();
        m.Stufen = [new StufenDto { KarriereplanID = 5, Beginn = Tag, Ende = Ende, Prozent = 30 }, new StufenDto { KarriereplanID = 6, Beginn = Tag, Ende = Ende, Prozent = 30 }];
        var saved = await s.Update(m);
        // Level 5 keeps its own 30, while level 6 takes the 55 from Prozente in place of the 30
        // that was sent.
        Assert.Equal([30m, 55m], saved.Stufen.Select(x => x.Prozent));
        // Before the second save, the plan value changes to 60, level 6's own percentage is set to
        // 1, and level 5's Teilen flag is set.
        Connection.Execute("UPDATE Prozente SET Prozent=60");
        saved.Stufen[1].Prozent = 1;
        saved.Stufen[0].Teilen = true;
        // the unchanged level keeps its stored percentage; the changed one gets its own
        await s.Update(saved);
        // Ordered by the Karriereplan column, the stored values are still 30 and 55, so neither
        // the new 60 nor the sent 1 was written.
        Assert.Equal([30m, 55m], Connection.ExecuteList<decimal>("SELECT Prozent FROM Mitarbeiterstufe ORDER BY Karriereplan"));
    }

    [Fact]
    public async Task A_level_brings_its_description_client_and_percentages_and_a_membership_its_client_name()
    {
        Connection.Execute("INSERT INTO Karriereplan (ID, Stufe, Bezeichnung, Mandanten) VALUES (5, 3, 'Teamleiter', 20)");
        // Plan 5 belongs to client 20, and its Prozente row has BPProzent 20 and Stornoreserve 10.
        Connection.Execute("INSERT INTO Prozente (ID, Stufe, Prozent, BPProzent, Stornoreserve, GueltigAb, GueltigBis) VALUES (1, 5, 55, 20, 10, '20000101', '99991231')");
        var m = await Neu();
        m.Stufen.Add(new StufenDto { KarriereplanID = 5, Beginn = Tag, Ende = Ende });
        var g = await s.Update(m);
        var st = g.Stufen[0];
        // The read level joins Stufe and Bezeichnung into "3 Teamleiter", carries the plan's
        // client 20, and shows BPProzent as SPProzent and Stornoreserve as Stornofaktor; the
        // membership carries the name of client 10, Nord.
        Assert.Equal(("3 Teamleiter", 20m, 20m, 10m, "Nord"), (st.Bezeichnung, st.Mandant, st.SPProzent, st.Stornofaktor, g.Mandanten[0].MandantName));
    }

    [Fact]
    public async Task Update_refuses_values_the_database_cannot_hold()
    {
        Connection.Execute("INSERT INTO MitarbZusaetze (Art) VALUES ('Sprache')");
        var old = new DateTime(1700, 1, 1);
        // Each case changes one value and names the Key its refusal must carry: a VSHHoehe with a
        // fraction, a VSHBeitrag with three decimals, a register Nummer of 51 or Paragraph of 16
        // characters, dates in 1700, an unset Seit, a blank Nummer or Spartengruppe, the unknown
        // Zusatz kind Hobby, and superior 2 while only employee 1 exists.
        var faelle = new (Action<MitarbeiterDto> Aendern, string Key)[]
        {
            (m => m.VSHHoehe = 0.5m, "VSHHoehe"),
            (m => m.VSHBeitrag = 1.005m, "VSHBeitrag"),
            (m => m.Register.Add(new RegisterDto { Von = Tag, Bis = Ende, Nummer = new string('1', 51) }), "Register[0].Nummer"),
            (m => m.Register.Add(new RegisterDto { Von = Tag, Bis = Ende, Paragraph = new string('1', 16) }), "Register[0].Paragraph"),
            (m => m.Mandanten[0].Eintritt = old, "Mandanten[0].Eintritt"),
            (m => m.Fehlzeiten.Add(new FehlzeitenDto { Beginn = Tag, Ende = old }), "Fehlzeiten[0].Ende"),
            (m => m.Kleinunternehmer.Add(new KleinunternehmerDto()), "Kleinunternehmer[0].Seit"),
            (m => m.Direktvertraege.Add(new DirektvertragsDto { Beginn = Tag, Ende = Ende, Nummer = " " }), "Direktvertraege[0].Nummer"),
            (m => m.Direktvertraege.Add(new DirektvertragsDto { Beginn = Tag, Ende = Ende, Nummer = "1", Spartengruppe = " " }), "Direktvertraege[0].Spartengruppe"),
            (m => m.Direktvertraege.Add(new DirektvertragsDto { Beginn = old, Ende = Ende, Nummer = "1" }), "Direktvertraege[0].Beginn"),
            (m => m.Zusaetze.Add(new ZusatzDto { Art = "Hobby" }), "Zusaetze"),
            (m => m.Vorgesetzte.Add(new VorgesetztenDto { Vorgesetzter = 2, Beginn = Tag, Ende = Ende }), "Vorgesetzte"),
        };
        // Each case reloads the same saved employee, so no change carries over into the next case;
        // the added detail is the only entry in its list, which is why index 0 points at it.
        var neu = await Neu();
        foreach (var (aendern, key) in faelle)
        {
            var m = await s.GetSingle(neu.Id);
            aendern(m!);
            Assert.Equal(key, (await Assert.ThrowsAsync<ValidationException>(() => s.Update(m!))).Key);
        }
    }

    [Fact]
    public async Task Superiors_are_changed_only_when_they_exist_and_belong_to_the_employee()
    {
        var m = await Neu();
        var chef = await Neu();
        // Rows 1 and 3 make employee 2 a superior of employee 1, row 1 with Direkt 1 and row 3
        // with Direkt 0; row 2 is the reverse relation.
        Connection.Execute("INSERT INTO Mitarbeiterstrukt (_ID, Mitarbeiter, Vorgesetzter, Mandant, Beginn, Ende, Direkt) VALUES (1, 1, 2, 10, '20200101', '99991231', 1), (2, 2, 1, 10, '20200101', '99991231', 1), (3, 1, 2, 10, '20200101', '99991231', 0)");
        var g = (await s.GetSingle(m.Id))!;
        // Only row 1, the direct one, is loaded as the employee's superior.
        var v = Assert.Single(g.Vorgesetzte);
        Assert.Equal((1m, chef.Id, Tag), (v.ID, v.Vorgesetzter, v.Beginn));
        v.Beginn = Tag.AddYears(1);
        // A changed start date of the loaded superior row is saved.
        Assert.Equal(Tag.AddYears(1), (await s.Update(g)).Vorgesetzte.Single().Beginn);

        // Each case edits the reloaded superior row and expects a message containing the given
        // text: an end not after the start, a date in 1700, the employee as his own superior, the
        // unknown employee 99, and row 2, which is not one of this employee's superior rows.
        foreach (var (aendern, text) in new (Action<VorgesetztenDto>, string)[]
        {
            (x => x.Ende = x.Beginn, "nach dem Beginn"),
            (x => x.Beginn = new DateTime(1700, 1, 1), "gueltiges"),
            (x => x.Vorgesetzter = m.Id, "eigener"),
            (x => x.Vorgesetzter = 99, "vorhandenen"),
            (x => x.ID = 2, "nicht mehr vorhanden"),
        })
        {
            var h = (await s.GetSingle(m.Id))!;
            aendern(h.Vorgesetzte[0]);
            Assert.Contains(text, (await Assert.ThrowsAsync<ValidationException>(() => s.Update(h))).Message);
        }
        // Row 2 still names employee 1 as superior, so none of the refused saves changed it.
        Assert.Equal(1m, Connection.ExecuteEx("SELECT Vorgesetzter FROM Mitarbeiterstrukt WHERE _ID=2", null));
    }

    [Fact]
    public async Task A_failed_save_is_rolled_back_and_reported()
    {
        var m = await Neu();
        m.Name = "Geaendert";
        // An account type of 99 gets past validation but makes the save throw, which is reported
        // as a plain Exception with a fixed message.
        m.Kontotyp = (MitarbeiterDto.Kontotypen)99;
        var e = await Assert.ThrowsAsync<Exception>(() => s.Update(m));
        Assert.Equal("Der Mitarbeiter konnte nicht gespeichert werden!", e.Message);
        // The name change sent with it was rolled back.
        Assert.Equal("Neuer\u00ffMitarbeiter", Connection.ExecuteEx("SELECT Name FROM Mitarbeiter", null));
        // without rights on the employee nothing is saved
        m.Kontotyp = MitarbeiterDto.Kontotypen.Konto;
        // With no signed-in user, the save is refused with SecurityException.
        User.Current = null!;
        await Assert.ThrowsAsync<SecurityException>(() => s.Update(m));
    }

    [Fact]
    public async Task The_kind_of_account_is_read_from_the_activity()
    {
        var m = await Neu();
        // Each stored Taetigkeit reads as one account type, and a null Taetigkeit reads as
        // Angestellter.
        foreach (var (taetigkeit, typ) in new (string?, MitarbeiterDto.Kontotypen)[] { (null, MitarbeiterDto.Kontotypen.Angestellter), ("Selbstaendig", MitarbeiterDto.Kontotypen.Selbstraendig),
            ("FDLAngestellt", MitarbeiterDto.Kontotypen.Angestellter_bei_FDL), ("Regionalbestand", MitarbeiterDto.Kontotypen.Regionalkonto), ("Konto", MitarbeiterDto.Kontotypen.Konto) })
        {
            Connection.Execute("UPDATE Mitarbeiter SET Taetigkeit=@T", "@T", taetigkeit);
            Assert.Equal(typ, (await s.GetSingle(m.Id))!.Kontotyp);
        }
        // A Taetigkeit without a matching account type makes the read throw
        // InvalidOperationException, while an unknown ID just gives null.
        Connection.Execute("UPDATE Mitarbeiter SET Taetigkeit='Rentner'");
        await Assert.ThrowsAsync<InvalidOperationException>(() => s.GetSingle(m.Id));
        Assert.Null(await s.GetSingle(99));
    }

    [Fact]
    public async Task GetStatus_GetBueros_and_GetRegisterBehoerden_list_the_choices()
    {
        Connection.Execute("INSERT INTO Mitarbeiterstatus (Art) VALUES ('Inaktiv'), ('Aktiv')");
        // The status list comes back sorted by name.
        Assert.Equal(["Aktiv", "Inaktiv"], await s.GetStatus());

        Connection.Execute("INSERT INTO Bueros (ID, Nummer, Name) VALUES (1, '1', 'Zentrale'), (2, '2', 'Neues' + CHAR(255) + 'Buero'), (3, '3', NULL)");
        // Office 2, whose name contains character 255 just as the placeholder names do, is left
        // out of the list, and an office without a name keeps a null Bezeichnung.
        Assert.Equal([(1m, "1", "Zentrale"), (3m, "3", null)], (await s.GetBueros()).Select(b => (b.ID, b.Nummer, b.Bezeichnung)));

        Connection.Execute("INSERT INTO Person (ID, Name) VALUES (7, 'IHK Berlin'), (8, 'IHK Neubrandenburg')");
        Connection.Execute("INSERT INTO RegMitarbeiter (ID, Mitarbeiter, Von, Bis, Behoerde, Typ) VALUES (1, 1, '20200101', '99991231', 7, 1), (2, 2, '20200101', '99991231', 7, 1), (3, 2, '20200101', '99991231', 8, 2)");
        // Authority 7 is used by two register rows and 8 by one, yet each appears only once; the
        // order is not relied on.
        Assert.Equal(["IHK Berlin", "IHK Neubrandenburg"], (await s.GetRegisterBehoerden()).Select(r => r.Name).Order());
    }

    [Fact]
    public async Task GetLookup_finds_only_an_active_employee_with_a_current_client()
    {
        var m = await Neu();
        var l = await s.GetLookup(m.Id);
        // The lookup carries the employee's current client, 10.
        Assert.Equal((m.Id, "1", "Neuer\u00ffMitarbeiter", 10m), (l.Id, l.Nummer, l.Name, l.Mandant));
        // Setting every Austritt to Tag leaves no current client, and the lookup then returns an
        // empty result with Id 0 instead of null.
        Connection.Execute("UPDATE MitarbeiterMandant SET Austritt='20200101'");
        Assert.Equal(0m, (await s.GetLookup(m.Id)).Id);
    }

    [Fact]
    public async Task GetProvisionen_lists_the_bookings_newest_first()
    {
        Connection.Execute("INSERT INTO Vertraege (ID, Antragsnummer) VALUES (5, 'A-5')");
        Connection.Execute("INSERT INTO Provision (ID, Mitarbeiter, Vertrag, AbrechDatum, Brutto, Netto, Art, Mandanten, GeldeingangMandant) VALUES (1, 1, 5, '20240101', 100, 90, 'AP', 10, 20), (2, 1, 6, '20250101', -10, NULL, 'Storno', NULL, NULL), (3, 2, 5, '20250101', 1, 1, 'AP', 10, 10)");
        var p = await s.GetProvisionen(1);
        // Only bookings of employee 1 are listed, the one with the later AbrechDatum first.
        Assert.Equal([2m, 1m], p.Select(x => x.Id));
        // Booking 1 brings its contract's Antragsnummer and the numbers of both its client 10 and
        // its payment client 20.
        Assert.Equal((5m, "A-5", 100m, 90m, "M10", 20m, "M20"), (p[1].VertragId, p[1].Antragsnummer, p[1].Brutto, p[1].Netto, p[1].MandantNummer, p[1].GeldeingangsmandantId, p[1].GeldeingangsmandantNummer));
        // Booking 2 points at contract 6, which has no row, and has no clients, so those fields
        // read as null, and so does its null Netto.
        Assert.Equal(((string?)null, (decimal?)null, (string?)null), (p[0].Antragsnummer, p[0].Netto, p[0].MandantNummer));
    }

    [Fact]
    public async Task DeleteDetail_deletes_a_detail_row_of_the_employee_only()
    {
        var m = await Neu();
        m.Bueros.Add(new BueroDetDto { Buero = 4, Beginn = Tag, Ende = Ende });
        var saved = await s.Update(m);
        // Superior row 1 belongs to employee 1, so it can be deleted through that employee.
        Connection.Execute("INSERT INTO Mitarbeiterstrukt (_ID, Mitarbeiter, Vorgesetzter, Direkt) VALUES (1, 1, 2, 1)");
        var user = User.Current;
        User.Current = null!;
        // Without a signed-in user, the delete is refused with SecurityException.
        await Assert.ThrowsAsync<SecurityException>(() => s.DeleteDetail(m.Id, "Bueros", saved.Bueros[0].ID));
        User.Current = user;
        // Employee 2 does not own the office row, so this delete removes nothing and does not
        // throw.
        await s.DeleteDetail(2, "Bueros", saved.Bueros[0].ID);
        Assert.Single((await s.GetSingle(m.Id))!.Bueros);
        // Named by the owning employee, the rows in Bueros, Vorgesetzte and Mandanten are each
        // removed.
        await s.DeleteDetail(m.Id, "Bueros", saved.Bueros[0].ID);
        await s.DeleteDetail(m.Id, "Vorgesetzte", 1);
        await s.DeleteDetail(m.Id, "Mandanten", saved.Mandanten[0].ID);
        var g = (await s.GetSingle(m.Id))!;
        Assert.Empty(g.Bueros.Concat<DetailDto>(g.Vorgesetzte).Concat(g.Mandanten));
        // A list name the service does not handle throws ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => s.DeleteDetail(m.Id, "Hobbys", 1));
    }
}
