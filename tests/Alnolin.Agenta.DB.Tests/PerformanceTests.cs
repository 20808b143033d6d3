/*
 * Tests PerformanceService.GetKunden against database rows that each test inserts. The constructor
 * seeds three employees, where employee 2 carries identification id 1. It also seeds one line of
 * business in group Vorsorge and product 1 in that line. The Kunde helper adds a customer, a main
 * person with the same id and a contract with the same id ending six months ahead. Each test then
 * adds tasks, follow-ups, consultations, visits or life policy rows and checks which customers
 * GetKunden returns, in what order, and which events fall under each Ereignis key.
 */
using BJ.DB;
using Alnolin.Agenta.Performance;
using Xunit;
using E = Alnolin.Agenta.Performance.KundenDto.Ereignis;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>The performance view: an employee's customers with their open tasks, follow-ups and maturing life policies.</summary>
public class PerformanceTests : ServiceTest
{
    /// <summary>
    /// Built on the same Connection, Options and User that the seed statements use, so the service
    /// reads exactly the rows each test inserts.
    /// </summary>
    readonly PerformanceService s;

    public PerformanceTests()
    {
        s = new PerformanceService(Connection, Options, User);
        // Employee 2 points at employee 1 through IdentifikationsID, which is why the last test
        // gets employee 2's customers from GetKunden(1). Employee 3 has no link and owns the
        // customer that must be left out.
        Connection.Execute("INSERT INTO Mitarbeiter (ID, Nummer, IdentifikationsID) VALUES (1, '1', NULL), (2, '2', 1), (3, '3', NULL)");
        Connection.Execute("INSERT INTO Sparten (ID, Nummer, Gruppe) VALUES (1, '100', 'Vorsorge')");
        // The product names its line by the number '100', not by the line id. Every contract the
        // Kunde helper creates uses this product.
        Connection.Execute("INSERT INTO Produkte (ID, Sparte) VALUES (1, '100')");
    }

    /// <summary>Customer id (employee ma, name) with its main person id and a contract id of that person.</summary>
    void Kunde(int id, int ma, string name = "Haushalt")
    {
        // Customer, main person and contract all share the id, so one number names all three in
        // the asserts. Kunde(10, 1), for example, gives customer number K10, person surname
        // Person10 and application number A10.
        Connection.Execute("INSERT INTO Kunden (ID, Nummer, Name, Mitarbeiter, Person) VALUES (@ID, @Nr, @Name, @MA, @ID)", "@ID", id, "@Nr", "K" + id, "@Name", name, "@MA", ma);
        Connection.Execute("INSERT INTO Person (ID, Kunden, Vorname, Name) VALUES (@ID, @ID, 'Eva', @Name)", "@ID", id, "@Name", "Person" + id);
        Connection.Execute("INSERT INTO Vertraege (ID, Kunden, Person, Produkte, Antragsnummer, Endedatum) VALUES (@ID, @ID, @ID, 1, @A, DATEADD(MONTH, 6, GETDATE()))", "@ID", id, "@A", "A" + id);
    }

    [Fact]
    public async Task GetKunden_lists_each_person_once_with_its_events_by_kind()
    {
        // Both customers belong to employee 1. Customer 10 collects the tasks and follow-ups, and
        // customer 20 gets only a maturing life policy.
        Kunde(10, 1);
        Kunde(20, 1);
        // Of the three tasks only task 1 is expected under OpenNachArbeit: task 2 is flagged
        // NurInfo and task 3 has a done date.
        Connection.Execute("INSERT INTO Nacharbeiten (ID, Vertraege, Grundlang, Erledigtermin, NurInfo) VALUES (1, 10, 'Police prüfen', '20250101', 0), (2, 10, 'Info', '20250101', 1)");
        Connection.Execute("INSERT INTO Nacharbeiten (ID, Vertraege, Grundlang, Erledigtermin, Erledigtdatum) VALUES (3, 10, 'erledigt', '20250101', '20250102')");
        // This contract follow-up becomes the first Wiedervorlage entry, described as 'Vertrag
        // A10' with id 10.
        Connection.Execute("UPDATE Vertraege SET Wiedervorlage = GETDATE() WHERE ID = 10");
        // Only the consultation whose follow-up lies three days back is expected; the one three
        // days ahead does not show up. The appointment below refers to consultation 1 and appears
        // as the protocol entry with id 1.
        Connection.Execute("INSERT INTO BER_Beratung (Kunde, Mitarbeiter, AufgabenFDL, Folgetermin) VALUES (10, 1, 'Angebot', DATEADD(DAY, -3, GETDATE())), (10, 1, 'später', DATEADD(DAY, 3, GETDATE()))");
        Connection.Execute("INSERT INTO BER_Termin (Beratung, Berater, Zeit, Anlass) VALUES (1, 1, DATEADD(DAY, -1, GETDATE()), 'Protokoll')");
        // Visit 1 has neither reason nor follow-up. The expected ids show that both the
        // Jahresgespräch entry and, once the next statement gives it a reason, the self-set
        // 'anrufen' entry come from visit 2.
        Connection.Execute("INSERT INTO Kundenbesuche (ID, Kunden, Mitarbeiter, Zeit, Art, Grund, Wiedervorlage) VALUES (1, 10, 1, DATEADD(YEAR, -2, GETDATE()), 'Jahresgespräch', NULL, NULL), (2, 10, 1, DATEADD(MONTH, -13, GETDATE()), 'Jahresgespräch', NULL, GETDATE())");
        Connection.Execute("UPDATE Kundenbesuche SET Grund = 'anrufen' WHERE ID = 2");
        // The payout of 500.4 on contract 20, with no subsidy type, is expected as 'Kapital zur
        // Auszahlung: 500€', without its fraction.
        Connection.Execute("INSERT INTO VersLV (LV_PoliceRef, LV_AblaufLst, LV_Foerderungsart) VALUES (20, 500.4, NULL)");
        // A status row valid from 2000 to 9999 marks contract 20 as a running Vertrag.
        Connection.Execute("INSERT INTO Vertragsstatus (Vertraege, Status, Datum, Gueltigbis) VALUES (20, 'Vertrag', '20000101', '99991231')");

        var kunden = await s.GetKunden(1);

        // One entry per person, ordered by person id.
        Assert.Equal([10m, 20m], kunden.Select(k => k.PersonID));
        var k = kunden[0];
        Assert.Equal((10m, "K10", "Eva Person10"), (k.KundenID, k.Kundennummer as string, k.Vollername as string));
        // Ereignise is keyed by kind, and a kind without events has no key at all, as the check on
        // AuslaufendeLV for customer 10 shows.
        var n = Assert.Single(k.Ereignise[E.OpenNachArbeit]);
        Assert.Equal((1m, new DateTime(2025, 1, 1), "Police prüfen"), (n.ID, n.Termin, n.Beschreibung as string));
        Assert.IsType<KundenDto.ServiceauftragsDto>(n);
        // Follow-ups come in a fixed order by source: contract, consultation, protocol, annual
        // meeting, self-set.
        Assert.Equal([typeof(KundenDto.WvlVertraegeDto), typeof(KundenDto.WvlBeratungDto), typeof(KundenDto.WvlGespraechsprotokollDto), typeof(KundenDto.WvlJahresgespraechDto), typeof(KundenDto.WvlSelbstgelegtDto)],
            k.Ereignise[E.Wiedervorlage].Select(w => w.GetType()));
        Assert.Equal(["Vertrag A10", "Angebot", "Protokoll", "Jahresgespräch", "anrufen"], k.Ereignise[E.Wiedervorlage].Select(w => w.Beschreibung as string));
        Assert.Equal([10m, 1m, 1m, 2m, 2m], k.Ereignise[E.Wiedervorlage].Select(w => w.ID));
        Assert.False(k.Ereignise.ContainsKey(E.AuslaufendeLV));
        var lv = Assert.Single(kunden[1].Ereignise[E.AuslaufendeLV]);
        Assert.Equal((20m, "Kapital zur Auszahlung: 500€", "Eva Person20"), (lv.ID, lv.Beschreibung as string, kunden[1].Vollername as string));
    }

    [Fact]
    public async Task Placeholder_customers_other_employees_and_excluded_policies_are_left_out()
    {
        // Customer 10 carries the placeholder household name and is expected to be left out
        // despite its open task.
        Kunde(10, 1, "Neue\u00ffFirma");
        // Customer 20 belongs to employee 3, who has no link to employee 1.
        Kunde(20, 3);
        Kunde(30, 1);
        Connection.Execute("INSERT INTO Nacharbeiten (ID, Vertraege, Grundlang, Erledigtermin) VALUES (1, 10, 'x', '20250101'), (2, 20, 'x', '20250101')");
        Connection.Execute("UPDATE Vertraege SET Wiedervorlage = GETDATE()");
        // All three contracts get a maturing policy. Customer 30's policy, with subsidy type
        // 'Riester', is not reported, so 30 keeps only its Wiedervorlage key.
        Connection.Execute("INSERT INTO VersLV (LV_PoliceRef, LV_AblaufLst, LV_Foerderungsart) VALUES (10, 1, 'keine'), (20, 1, 'keine'), (30, 1, 'Riester')");
        Connection.Execute("INSERT INTO Vertragsstatus (Vertraege, Status, Datum, Gueltigbis) SELECT ID, 'Vertrag', '20000101', '99991231' FROM Vertraege");

        var kunden = await s.GetKunden(1);

        var k = Assert.Single(kunden);
        Assert.Equal(30m, k.KundenID);
        Assert.Equal([E.Wiedervorlage], k.Ereignise.Keys);
        // An employee without customers yields an empty list rather than an error.
        Assert.Empty(await s.GetKunden(99));
    }

    [Fact]
    public async Task An_employee_is_found_by_its_id_and_by_its_identification_id()
    {
        Kunde(10, 1);
        Kunde(20, 2);
        Connection.Execute("INSERT INTO Nacharbeiten (ID, Vertraege, Grundlang, Erledigtermin) VALUES (1, 10, 'x', '20250101'), (2, 20, 'x', '20250101')");
        Connection.Execute("UPDATE Vertraege SET Wiedervorlage = GETDATE()");

        var kunden = await s.GetKunden(1);

        Assert.Equal([10m, 20m], kunden.Select(k => k.KundenID));
        // Each customer carries exactly two events: its open task and its contract follow-up.
        Assert.All(kunden, k => Assert.Equal(2, k.Ereignise.Values.Sum(l => l.Count)));
    }
}
