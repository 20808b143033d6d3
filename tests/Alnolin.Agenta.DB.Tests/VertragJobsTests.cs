/*
 * Tests the contract service's jobs apart from plain loading and saving, on data the constructor
 * seeds. The seed has clients 7 and 8, employee 1 linked to client 7 only, company 3, a motor
 * product 11 and a pension product 12, and customers 20 and 30 with their persons. It also fills
 * the status and payment-interval lookup tables. The user holds a client role for 7, which limits
 * searches and lookups to client 7. Kfz creates motor contracts through Update, so IDs count up
 * from 1 within each test. On these the tests check search and its date phrases, saved searches,
 * explorer setup and CSV export, bulk changes, the chronology, new contracts from a line, and the
 * lookup lists.
 */
using System.Security;
using System.Text;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using BJ.DB;
using Xunit;
using Status = Alnolin.Agenta.Vertrag.VertragsstatusDto.Vertragsstatus;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>The contract jobs besides loading and saving: search, saved searches, explorer export, bulk change, chronology, new contract of a line, lists.</summary>
public class VertragJobsTests : ServiceTest
{
    readonly VertragsService svc;

    public VertragJobsTests()
    {
        // Customer 30 is of Typ 2, and person 21's AG points to it; GetHaushaltspersonen relies on
        // that link.
        Connection.ExecuteNonQuery("INSERT INTO Mandanten (ID, Nummer, Name) VALUES (7, 'M7', 'Nord'), (8, 'M8', 'Sued');"
            + "INSERT INTO Mitarbeiter (ID, Nummer, Name, Vorname) VALUES (1, '100', 'Berater', 'Bea'); INSERT INTO MitarbeiterMandant (ID, Mitarbeiter, Mandant) VALUES (1, 1, 7);"
            + "INSERT INTO Gesellschaften (ID, Nummer, Name, Kurzbezeichnung) VALUES (3, 'G3', 'Allsicher AG', 'ALS');"
            + "INSERT INTO Produkte (ID, Sparte, Nummer, Langbezeichnung, Gesellschaften) VALUES (11, 'KFZ', 'P11', 'Auto Komfort', 3), (12, 'RV', 'P12', 'Rente Plus', 3);"
            + "INSERT INTO Kunden (ID, Nummer, Name, Mitarbeiter, Person, Typ) VALUES (20, '1', 'Muster', 1, 21, 1), (30, '2', 'Tischlerei Holz', 1, 31, 2);"
            + "INSERT INTO Person (ID, Kunden, Name, Vorname, Geschlecht, AG) VALUES (21, 20, 'Muster', 'Max', 'M', 30), (22, 20, 'Muster', 'Erika', 'W', NULL), (31, NULL, 'Tischlerei Holz', NULL, NULL, NULL);"
            + "INSERT INTO Vertragsstati (Art, Gruppe) VALUES ('Antrag', 'Antrag'), ('Vertrag', 'Bestand'); INSERT INTO Zahlweisen (Kurz) VALUES ('J'), ('M')");
        // This role is the only client access the user has, so searches see client 7's contracts
        // and no others.
        User.Current.Rollen.Add(new Rolle { T = Rolle.Typen.Mandant, M = 7 });
        svc = new VertragsService(Options, new RisikenService(Connection), Connection, User);
    }

    /// <summary>A motor contract of customer 20 (Max) in client 7, begun on the given day; Id 1, 2, ... in order.</summary>
    async Task<VertragsDto> Kfz(string police, DateTime beginn) => await svc.Update(new KFZDto
    {
        VertraegeKID = 20, VNID = 21, ProduktID = 11, GesellschaftsId = 3, AV1ID = 1, Policenummer = police, Beginndatum = beginn, EndeDatum = beginn.AddYears(1),
        Antragsdatum = beginn.AddDays(-10), Zahlweise = Zahlweisen.Monatlich, Beitrag = 49.9m, Einheiten = 1, Vertragsstatus = Status.Antrag, Kennz = "HH-AB 1",
    });

    [Fact]
    public async Task Suche_finds_the_contracts_that_meet_every_criterion()
    {
        // Of the three contracts, only AB-1 both matches AB* and begins inside the last three
        // months: AB-2 is too old and XY-3 fails the pattern.
        await Kfz("AB-1", DateTime.Today.AddMonths(-2));
        await Kfz("AB-2", DateTime.Today.AddYears(-2));
        await Kfz("XY-3", DateTime.Today.AddMonths(-1));

        // KNr, VNr and MNr filter by the customer, employee and client numbers, not by IDs.
        var erg = await svc.Suche(new Fib4SuchDto { PNr = "AB*", Beginndatum = "vor 3 Monaten-heute", Sparte = "KFZ", Status = "Antrag", KNr = "1", VNr = "100", MNr = "M7" });

        var v = Assert.Single(erg);
        Assert.Equal((1m, "AB-1", "Muster", "Max", "Auto Komfort", "Allsicher AG", "Nord", "Bea Berater", "Antrag", "M", 49.9m), (v.VertragsId, v.VSNr, v.Name, v.Vorname, v.Produkt, v.Gesellschaft, v.MandantName, v.AV1Name, v.Status, v.ZW, v.Beitrag));
        // Under the key PNr the export values hold the product number, while the police number
        // sits under Policenummer.
        Assert.Equal(("AB-1", "P11"), (v.Exportwerte["Policenummer"].Text, v.Exportwerte["PNr"].Text));
        // The police number matches regardless of case, and a single relative date matches the
        // contract that begins on that day.
        Assert.Equal([3m], (await svc.Suche(new Fib4SuchDto { PNr = "xy-3", Beginndatum = "vor einem Monat" })).Select(e => e.VertragsId));
        await svc.Update(new RVDto { VertraegeKID = 20, VNID = 21, VP = 22, BeguenstigtTod = 21, ProduktID = 12, GesellschaftsId = 3, AV1ID = 1, Zahlweise = Zahlweisen.Jaehrlich, Beginndatum = new DateTime(2025, 1, 1), EndeDatum = new DateTime(2040, 1, 1), Vertragsstatus = Status.Antrag });
        // The search finds contract 4 through its insured person 22, matched without regard to
        // case; the motor contracts have no insured person set.
        Assert.Equal([(4m, "Erika Muster")], (await svc.Suche(new Fib4SuchDto { VersichertePerson = "erika", Gewerbe = false, Beitrag = "0-50" })).Select(e => (e.VertragsId, e.VPName)));
    }

    [Fact]
    public async Task A_search_without_criteria_lists_the_contracts_of_the_users_clients_and_refuses_what_it_cannot_scope()
    {
        await Kfz("AB-1", new DateTime(2025, 1, 1));
        await Kfz("AB-2", new DateTime(2025, 2, 1));
        // Moving contract 2 to client 8 puts it outside the user's client.
        Connection.ExecuteNonQuery("UPDATE Vertraege SET Mandanten = 8 WHERE ID = 2");

        Assert.Equal([1m], (await svc.Suche(new Fib4SuchDto())).Select(e => e.VertragsId));
        // An extra criterion the search does not know is refused under the key Suchvorlage.
        var e = await Assert.ThrowsAsync<ValidationException>(() => svc.Suche(new Fib4SuchDto { WeitereKriterien = { ["Farbe"] = "rot" } }));
        Assert.Equal("Suchvorlage", e.Key);
        User.Current.Rollen.Clear();
        // With no client role the search has no client to limit to and throws.
        await Assert.ThrowsAsync<Exception>(() => svc.Suche(new Fib4SuchDto()));
    }

    [Fact]
    public async Task The_commercial_flag_and_remark_of_a_created_or_saved_contract_are_found_by_the_search_and_kept_by_an_edit()
    {
        var v = await Kfz("KB1803", new DateTime(2025, 1, 1));
        await Kfz("KB1804", new DateTime(2025, 1, 1));
        (v.Gewerbe, v.Bemerkung) = (true, "Firmenwagen");
        await svc.Update(v);
        // Setting Id to 0 saves the changed contract again as a new contract 3; contract 2 is
        // KB1804.
        v.Id = 0;
        await svc.Update(v);

        // The commercial flag, a police-number text with the gv suffix, and the remark matched
        // without regard to case each find contracts 1 and 3.
        foreach (var s in new Fib4SuchDto[] { new() { Gewerbe = true }, new() { PNr = "KB1803 gv" }, new() { Bemerkung = "firmenwagen" } })
            Assert.Equal([1m, 3m], (await svc.Suche(s)).Select(e => e.VertragsId).Order());

        var g = await svc.GetSingle(3);
        g.Tarif = "T2";
        // Saving an edit of another field keeps the flag and the remark.
        await svc.Update(g);
        g = await svc.GetSingle(3);
        Assert.Equal(("T2", true, "Firmenwagen"), (g.Tarif, g.Gewerbe, g.Bemerkung));
        // The concatenation shows the flag stored as 1 next to the remark in the row.
        Assert.Equal("1Firmenwagen", Connection.ExecuteEx("SELECT GewerbeVertrag + Bemerkung FROM Vertraege WHERE ID=3", null));
    }

    /// <summary>
    /// Each phrase maps to today plus the given months and then days. For example "morgen + 2
    /// Wochen" is 0 months and 1 + 14 = 15 days.
    /// </summary>
    [Theory]
    [InlineData("heute", 0, 0)]
    [InlineData("vorgestern", 0, -2)]
    [InlineData("übermorgen", 0, 2)]
    [InlineData("vor 3 Monaten", -3, 0)]
    [InlineData("in einem Monat", 1, 0)]
    [InlineData("in 2 Wochen", 0, 14)]
    [InlineData("vor einem Tag", 0, -1)]
    [InlineData("morgen + 2 Wochen", 0, 15)]
    [InlineData("heute - 1 Monate", -1, 0)]
    public void PreProcessDate_turns_relative_German_phrases_into_dates(string text, int monate, int tage)
        => Assert.Equal(DateTime.Today.AddMonths(monate).AddDays(tage).ToString("dd.MM.yyyy"), VertragsService.preProcessDate(text));

    [Fact]
    public void PreProcessDate_handles_years_ends_of_periods_ranges_and_plain_text()
    {
        var heute = DateTime.Today;
        // In a range each end is converted on its own, and the hyphen between them is kept.
        Assert.Equal($"{heute.AddYears(-5):dd.MM.yyyy}-{heute:dd.MM.yyyy}", VertragsService.preProcessDate("vor 5 Jahren-heute"));
        Assert.Equal($"31.12.{heute.Year}", VertragsService.preProcessDate("Jahresende"));
        Assert.Equal($"01.01.{heute.Year}", VertragsService.preProcessDate("Jahresanfang"));
        Assert.Equal(VertragsService.NaechsterErster(heute).ToString("dd.MM.yyyy"), VertragsService.preProcessDate("nächster Erster"));
        // Arithmetic also works on an explicit date: one year and then one month are added to it.
        Assert.Equal("15.03.2024", VertragsService.preProcessDate("15.02.2023 + 1 Jahre + 1 Monate"));
        // Text that is no date phrase comes back unchanged, and null returns null.
        Assert.Equal("100-200", VertragsService.preProcessDate("100-200"));
        Assert.Null(VertragsService.preProcessDate(null!));
    }

    [Fact]
    public async Task A_saved_search_is_loaded_by_its_label_overwritten_under_it_and_listed_for_its_user_only()
    {
        // Labels are trimmed, so the second call overwrites this search under the same label.
        await svc.SucheSpeichern(new Fib4SuchDto { Sparte = "RV" }, " KFZ offen ");
        await svc.SucheSpeichern(new Fib4SuchDto { Sparte = "KFZ", Status = "Antrag", Gewerbe = true }, "KFZ offen");
        await svc.SucheSpeichern(new Fib4SuchDto { PNr = "AB*" }, "Alle AB");

        var s = await svc.SucheLaden("KFZ offen");
        Assert.Equal(("KFZ", "Antrag", true), (s.Sparte, s.Status, s.Gewerbe));
        // The list is sorted and holds each label once.
        Assert.Equal(["Alle AB", "KFZ offen"], await svc.AlleSuchenLaden());
        User.Current = new GenericUser { MAID = 2, Username = "andere" };
        // Saved searches belong to the employee: user 2 sees none and cannot load user 1's search.
        Assert.Empty(await svc.AlleSuchenLaden());
        Assert.Null(await svc.SucheLaden("KFZ offen"));
    }

    [Fact]
    public async Task A_saved_search_needs_a_label_and_an_unknown_label_loads_nothing()
    {
        Assert.Null(await svc.SucheLaden("gibt es nicht"));
        // A blank label is refused under the key Bezeichnung.
        Assert.Equal("Bezeichnung", (await Assert.ThrowsAsync<ValidationException>(() => svc.SucheSpeichern(new Fib4SuchDto(), " "))).Key);
        // 101 characters is refused as too long.
        await Assert.ThrowsAsync<ValidationException>(() => svc.SucheSpeichern(new Fib4SuchDto(), new string('x', 101)));
        Assert.Empty(await svc.AlleSuchenLaden());
    }

    [Fact]
    public async Task GetExplorerSetup_offers_the_clients_employees_statuses_payment_intervals_and_export_columns()
    {
        // The client's setting lists the extra export columns separated by semicolons, with spaces
        // and empty entries.
        Connection.ExecuteNonQuery("INSERT INTO EinstellungenArten (ID, Art) VALUES (1, 'ExcelVertragsSpalten'); INSERT INTO MandantenEinstellungen (Mandanten, Art, Wert) VALUES (7, 1, 'VNMail; KBNr;;')");

        var s = await svc.GetExplorerSetup();

        // The setup offers only the user's client, labelled as number and name.
        Assert.Equal([(7m, "M7 – Nord")], s.Mandanten.Select(m => (m.ID, m.Name)));
        // The setup offers the employees linked to that client, labelled as number and then name,
        // first name.
        Assert.Equal("100 – Berater, Bea", Assert.Single(s.Mitarbeiter).Name);
        // The setting is split, trimmed and cleared of empty entries, so two columns remain after
        // the statuses and payment intervals.
        Assert.Equal(["Antrag", "Vertrag", "J", "M", "VNMail", "KBNr"], s.Status.Concat(s.Zahlweisen).Concat(s.Exportspalten));
    }

    [Fact]
    public async Task ExportExplorer_writes_the_search_results_with_the_clients_extra_columns()
    {
        Connection.ExecuteNonQuery("INSERT INTO EinstellungenArten (ID, Art) VALUES (1, 'ExcelVertragsSpalten'); INSERT INTO MandantenEinstellungen (Mandanten, Art, Wert) VALUES (7, 1, 'VNMail;KBNr');"
            + "INSERT INTO KUKommunikation (ID, Kunden, Art, Nummer) VALUES (1, 20, 'Telefon privat', '040 1'), (2, 20, 'E-Mail privat', 'max@example.org')");
        await Kfz("AB-1", new DateTime(2025, 1, 1));

        // Exports the results of an unfiltered search, here the one contract.
        var datei = await svc.ExportExplorer(new ExplorerExportauftrag { Ergebnisse = await svc.Suche(new Fib4SuchDto()) });

        // The file is UTF-8; a leading byte-order mark and the trailing newline are removed before
        // the split into lines.
        var zeilen = Encoding.UTF8.GetString(datei.Inhalt).TrimStart('\uFEFF').TrimEnd().Split(Environment.NewLine);
        Assert.Equal("text/csv", datei.Inhaltstyp);
        Assert.EndsWith(";Zahlweise;Beitrag;VNMail;KBNr", zeilen[0]);
        // The contribution is written with a decimal comma and four places, and dates as
        // day.month.year. VNMail takes the customer's e-mail entry rather than the phone entry,
        // and KBNr holds 100.
        Assert.Equal("1;AB-1;Muster;Muster;Max;KFZ;Auto Komfort;Allsicher AG;Antrag;01.01.2025;01.01.2026;M;49,9000;max@example.org;100", zeilen[1]);
        // An order without results is refused.
        await Assert.ThrowsAsync<ValidationException>(() => svc.ExportExplorer(new ExplorerExportauftrag()));
    }

    [Fact]
    public async Task SammelAendern_changes_every_chosen_contract_and_records_a_status_only_where_it_changes()
    {
        await Kfz("AB-1", new DateTime(2025, 1, 1));
        await Kfz("AB-2", new DateTime(2025, 1, 1));
        // Setting contract 2 to Vertrag beforehand means the later change leaves its status the
        // same.
        await svc.SammelAendern(new VertragsSammelaenderung { VertragsIDs = [2], Status = "Vertrag" });

        // The duplicate ID 2 counts once. The payment interval " j " is trimmed and read without
        // regard to case.
        var erg = await svc.SammelAendern(new VertragsSammelaenderung { VertragsIDs = [1, 2, 2], Status = "Vertrag", Zahlweise = " j ", Endedatum = new DateTime(2030, 6, 30) });

        Assert.Equal(2, erg.Anzahl);
        var l = await svc.Get(1, 2);
        Assert.All(l, v => Assert.Equal((Status.Vertrag, Zahlweisen.Jaehrlich, new DateTime(2030, 6, 30)), (v.Vertragsstatus, v.Zahlweise, v.EndeDatum)));
        // Two status rows: one from the first change of contract 2 and one for contract 1. The
        // repeated status on contract 2 adds none.
        Assert.Equal(2, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Vertragsstatus WHERE Status = 'Vertrag'", null)!);
    }

    [Fact]
    public async Task A_bulk_change_is_refused_as_a_whole_when_a_contract_or_a_value_is_not_allowed()
    {
        await Kfz("AB-1", new DateTime(2025, 1, 1));
        await Kfz("AB-2", new DateTime(2025, 1, 1));
        // Contract 2 now has the pension product, so changing it to the motor product P11 crosses
        // lines.
        Connection.ExecuteNonQuery("UPDATE Vertraege SET Produkte = 12 WHERE ID = 2");

        // A change naming no field to set is refused under Sammeländerung.
        Assert.Equal("Sammeländerung", (await Assert.ThrowsAsync<ValidationException>(() => svc.SammelAendern(new VertragsSammelaenderung { VertragsIDs = [1] }))).Key);
        Assert.Equal("Status", (await Assert.ThrowsAsync<ValidationException>(() => svc.SammelAendern(new VertragsSammelaenderung { VertragsIDs = [1], Status = "Erfunden" }))).Key);
        // The valid payment interval is not written when the end date before the start is refused.
        Assert.Equal("Endedatum", (await Assert.ThrowsAsync<ValidationException>(() => svc.SammelAendern(new VertragsSammelaenderung { VertragsIDs = [1, 2], Zahlweise = "J", Endedatum = new DateTime(2024, 1, 1) }))).Key);
        Assert.Equal("Produkt", (await Assert.ThrowsAsync<ValidationException>(() => svc.SammelAendern(new VertragsSammelaenderung { VertragsIDs = [1, 2], Produktnummer = "P11" }))).Key);
        User.Current = null!;
        // Without a user both the bulk change and the export throw SecurityException.
        await Assert.ThrowsAsync<SecurityException>(() => svc.SammelAendern(new VertragsSammelaenderung { VertragsIDs = [1], Zahlweise = "J" }));
        await Assert.ThrowsAsync<SecurityException>(() => svc.ExportExplorer(new ExplorerExportauftrag { Ergebnisse = [new Fib4SuchErgebnisDto { VertragsId = 1 }] }));
        // No refused change wrote anything: the highest payment interval stored is still M.
        Assert.Equal("M", Connection.ExecuteEx("SELECT MAX(Zahlweise) FROM Vertraege", null));
    }

    [Fact]
    public async Task GetChronologie_gathers_statuses_processes_service_orders_and_the_customers_consultations()
    {
        await Kfz("AB-1", new DateTime(2025, 1, 1));
        // Creates one process, one service order and one consultation appointment with the
        // customer's adviser, one row each.
        Connection.ExecuteNonQuery("INSERT INTO Vertraegetermine (ID, Vertraege, Datum, Grund, Grundlang, Username) VALUES (1, 1, '2025-02-01', 'K', 'Kündigung', 'bea');"
            + "INSERT INTO Nacharbeiten (ID, Vertraege, Datum, Grund, Grundlang, Username) VALUES (1, 1, '2025-03-01', 'A', 'Adresse', 'bea');"
            + "INSERT INTO BER_Beratung (Kunde, Mitarbeiter) VALUES (20, 1); INSERT INTO BER_Termin (Beratung, Zeit, SonstigerAnlass) VALUES (1, '2025-04-01 10:00', 'Jahresgespräch')");

        var c = await svc.GetChronologie(1);

        // The groups come in this order, with the status entry from creating the contract last.
        Assert.Equal(["Vertragsprozesse", "Serviceaufträge", "Gesprächsprotokoll", "Vertragsstatus"], c.Select(e => e.Art));
        // The process text joins the short and the long reason with a space.
        Assert.Equal(("K Kündigung", new DateTime(2025, 2, 1), "bea"), (c[0].Bemerkung, c[0].Datum, c[0].Mitarbeiter));
        // The consultation gives the adviser's surname as the employee.
        Assert.Equal(("Jahresgespräch", new DateTime(2025, 4, 1), "Berater"), (c[2].Bemerkung, c[2].Datum, c[2].Mitarbeiter));
        // The status entry carries the creation day and the user who created the contract.
        Assert.Equal(("Antrag", DateTime.Today, "tester"), (c[3].Bemerkung, c[3].Datum, c[3].Mitarbeiter));
    }

    [Fact]
    public async Task CreateFromSparte_builds_a_new_contract_that_Update_stores()
    {
        // From the line, person 21 and product 11, the new contract takes customer 20, company 3
        // and adviser 1; it is not yet stored.
        var v = Assert.IsType<KFZDto>(await svc.CreateFromSparte("KFZ", 21, 11));
        Assert.Equal((0m, 20m, 21m, 3m, 11m, 1m, Status.Stammdaten), (v.Id, v.VertraegeKID, v.VNID, v.GesellschaftsId, v.ProduktID, v.AV1ID, v.Vertragsstatus));

        (v.Beginndatum, v.EndeDatum, v.Zahlweise, v.Kennz) = (new DateTime(2025, 1, 1), new DateTime(2026, 1, 1), Zahlweisen.Jaehrlich, "HH-X 1");
        var k = Assert.IsType<KFZDto>(await svc.Update(v));
        // Update stores it as contract 1 with status Stammdaten and fills in the product name.
        Assert.Equal((1m, Status.Stammdaten, "Auto Komfort", "HH-X 1"), (k.Id, k.Vertragsstatus, k.Produkt, k.Kennz));

        // Product 12 belongs to another line and is refused under Produkt; the unknown person 99
        // is refused under Versicherungsnehmer.
        Assert.Equal("Produkt", (await Assert.ThrowsAsync<ValidationException>(() => svc.CreateFromSparte("KFZ", 21, 12))).Key);
        Assert.Equal("Versicherungsnehmer", (await Assert.ThrowsAsync<ValidationException>(() => svc.CreateFromSparte("KFZ", 99, 11))).Key);
    }

    [Fact]
    public async Task The_lookup_lists_give_companies_statuses_and_service_order_reasons()
    {
        // Adds company 4 and one reason each for service orders and for their completion.
        Connection.ExecuteNonQuery("INSERT INTO Gesellschaften (ID, Name) VALUES (4, 'Neue' + CHAR(255) + 'Gesellschaft');"
            + "INSERT INTO Betreuungsgrund (Grund, Lang) VALUES ('A', 'Adressänderung'); INSERT INTO Erledigungsgrund (Grund, Lang) VALUES ('E', 'Erledigt')");

        // Only company 3 is listed; company 4 from the insert above does not appear.
        Assert.Equal(("Allsicher AG", "ALS"), (Assert.Single(await svc.GetGesellschaften()).Name, (await svc.GetGesellschaften())[0].Kurzbezeichnung));
        Assert.Equal([(Status.Antrag, "Antrag"), (Status.Vertrag, "Bestand")], (await svc.GetVertragsstatus()).Select(s => (s.Art, s.Gruppe)).OrderBy(s => s.Art));
        // The reason dictionaries are keyed by the short reason code.
        Assert.Equal("Adressänderung", (await svc.GetSAGruende())["A"]);
        Assert.Equal("Erledigt", (await svc.GetSAEGruende())["E"]);
    }

    [Fact]
    public async Task GetHaushaltspersonen_lists_the_households_persons_and_their_employers_only_when_asked()
    {
        // Without the flag, the list holds customer 20's persons 21 and 22, with M and W read as
        // male and female.
        var ohne = await svc.GetHaushaltspersonen(20);
        var mit = await svc.GetHaushaltspersonen(20, true);

        Assert.Equal([(21m, "Max", Geschlecht.Maennlich, 20m), (22m, "Erika", Geschlecht.Weiblich, 20m)], ohne.Select(p => (p.ID, p.Vorname, p.Geschlecht, p.KundenId)).OrderBy(p => p.ID));
        var ag = Assert.Single(mit, p => p.ID == 31);
        // With the flag, person 31 is added as the employer of person 21, carrying customer 30's
        // ID and number; its NULL gender reads as Unbekannt.
        Assert.Equal((3, "Tischlerei Holz", 30m, "2", Geschlecht.Unbekannt), (mit.Count, ag.Name, ag.KundenId, ag.KundenNummer, ag.Geschlecht));
        // An unknown customer gives an empty list.
        Assert.Empty(await svc.GetHaushaltspersonen(99));
    }

    [Fact]
    public async Task GetMoeglicheVertraegeVerwandt_offers_the_customers_other_unlinked_contracts_of_the_same_line()
    {
        await Kfz("AB-1", new DateTime(2025, 1, 1));
        await Kfz("AB-2", new DateTime(2025, 1, 1));
        await Kfz("", new DateTime(2025, 1, 1));
        await Kfz("AB-4", new DateTime(2025, 1, 1));
        // Contract 4 moves to the pension line, and contract 1 is already related to contract 2,
        // so neither is offered.
        Connection.ExecuteNonQuery("UPDATE Vertraege SET Produkte = 12 WHERE ID = 4; INSERT INTO VertraegeVerwandschaft (Vertraege, Verwandt, VerwGrad) VALUES (1, 2, 0)");

        var m = Assert.Single(await svc.GetMoeglicheVertraegeVerwandt(1));

        // Only contract 3 is offered. With its police number empty, its label is built from a-3
        // followed by the policyholder's name.
        Assert.Equal((3m, "a-3 (VN: Max Muster)"), (m.VertragsID, m.Antragsnummer));
    }
}
