/*
 * Exercises GPService against a database that the constructor seeds with two clients, two
 * employees, an office, one customer household, balance topics and wish types. Each test creates
 * or loads the protocol of customer 10 as employee 1 and checks the returned DTO, the rows the
 * service writes, or the exceptions it throws. The helper Gespeichert saves a protocol with one
 * appointment, a wish and a goal, and several tests start from it. Access depends on the Mandanten
 * role added to User.Current, which one test switches to client 2.
 */
using System.Security;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using BJ.DB;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>Conversation protocols: a household (customer 10, head 100, partner 101) of client 1, advised by employee 1.</summary>
public class GPTests : ServiceTest
{
    public GPTests()
    {
        // Grants the current user the role for client 1. The client-binding test later sets M to 2
        // and expects SecurityException.
        User.Current.Rollen.Add(new Rolle { T = Rolle.Typen.Mandanten, M = 1 });
        // Dates are written day first, and '31.12.9999' is an open end. Both employees belong to
        // client 1, but only employee 1 has an office, whose address later appears in
        // BesondereOrte. Only 'Eigenheim' is expected among the short-analysis wishes, not the
        // wish type whose Mandanten is 624.
        Connection.ExecuteNonQuery("""
            INSERT INTO Mandanten (ID, Nummer, Name, Art) VALUES (1, '7', 'Nord', 'Vertrieb'), (2, '8', 'Extern', 'Extern');
            INSERT INTO Mitarbeiter (ID, Nummer, Name, Vorname) VALUES (1, '100', 'Berg', 'Anna'), (2, '200', 'Hahn', 'Ben');
            INSERT INTO MitarbeiterMandant (ID, Mitarbeiter, Mandant, Eintritt, Austritt) VALUES (1, 1, 1, '01.01.2000', '31.12.9999'), (2, 2, 1, '01.01.2000', '31.12.9999');
            INSERT INTO Bueros (ID, Nummer, Name, Strasse, Hausnummer, Postleitzahl, Ort) VALUES (1, '1', 'Zentrale', 'Ring', '1', '10115', 'Berlin');
            INSERT INTO Mitarbeiterbuero (ID, Mitarbeiter, Bueros, Beginn, Ende) VALUES (1, 1, 1, '01.01.2000', '31.12.9999');
            INSERT INTO Kunden (ID, Nummer, Name, Vorname, Strasse, Hausnummer, Postleitzahl, Ort, Typ, Person) VALUES (10, 'K10', 'Meier', 'Eva', 'Weg', '5', '12345', 'Hof', 1, 100);
            INSERT INTO Person (ID, Kunden, Name, Vorname, PersonArt, Geburtsdatum) VALUES (100, 10, 'Meier', 'Eva', 1, '15.06.1980'), (101, 10, 'Meier', 'Jan', 2, '01.02.1982');
            INSERT INTO KUKommunikation (ID, Kunden, Person, Art, Nummer) VALUES (1, 10, 100, 'Handy privat', '0170 1');
            INSERT INTO Bilanzen (ID, Bezeichnung, Reihenfolge) VALUES (1, 'Absicherung', 1);
            INSERT INTO BilanzThemen (ID, Bilanzen, Bezeichnung, Abkuerzung, Sparte) VALUES (1, 1, 'Kfz-Haftpflicht', 'KH', 5), (2, 1, 'Berufsunfähigkeit', 'BU', NULL);
            INSERT INTO ZieleWuenscheArten (ID, Mandanten, Typ, Name, Reihenfolge) VALUES (1, 624, 1, 'Immobilie', 1), (2, 1, 1, 'Eigenheim', 1);
            """);
    }

    /// <summary>
    /// Each access creates a new GPService over the test's connection, options and user.
    /// </summary>
    GPService Service => new(Connection, Options, User);

    [Fact]
    public async Task FuerKunde_creates_the_protocol_once_and_Load_reads_it()
    {
        var dto = await Service.FuerKunde(10, 1);
        Assert.Equal((10m, 1m, true, "K10", "Eva Meier"), (dto.KundenID, dto.MitarbeiterID, dto.KannAendern, dto.Kundennummer, dto.VollerName));
        // A second FuerKunde must return the same BeratungsID, so the protocol is created only on
        // the first call.
        Assert.Equal((await Service.FuerKunde(10, 1)).BeratungsID, dto.BeratungsID);
        Assert.Equal(["Eva Meier", "Jan Meier"], dto.Personen.Select(p => p.Name));
        // The customer's own address comes first, then the office address of employee 1.
        Assert.Equal(["Weg 5, 12345 Hof", "Ring 1, 10115 Berlin"], dto.BesondereOrte);
        Assert.Equal([1m], dto.Berater.Keys);
        // Both employees of client 1 are offered as co-advisers, but only employee 1 as adviser.
        Assert.Equal([1m, 2m], dto.Beisitzer.Keys.Order());
        // Topic 2 has no status set and reads as Frei.
        Assert.Equal(GPThemenstatus.Frei, dto.Themenstatus[2]);
        Assert.Equal("Eigenheim", Assert.Single(dto.Kurzanalyse.Wuensche).Name);
        Assert.Equal(2, dto.Kurzanalyse.Personen.Count);
    }
    
    /// <summary>The protocol of customer 10 with one new appointment (head and partner, topic 1, SMS reminder), a wish and a goal.</summary>
    async Task<GespraechsprotokollDto> Gespeichert()
    {
        var dto = await Service.FuerKunde(10, 1);
        dto.Notizen = "<p>Notiz</p>";
        dto.Themenstatus[1] = GPThemenstatus.Analysiert;
        // The appointment lies three days ahead at 10:00, so the SMS reminder meets the rule of at
        // least one day ahead. ThemenIDs lists topic 1 twice, and the save test expects it to be
        // stored once.
        dto.Termine.Add(new GPTerminDto { Zeit = DateTime.Today.AddDays(3).AddHours(10), Ort = "Weg 5, 12345 Hof", Berater = 1, Beisitzer = 2, Anlass = 1, TeilnehmerIDs = [100, 101], ThemenIDs = [1, 1], SMS = "0170 1" });
        dto.Kurzanalyse.Wuensche[0].Beschreibung = "Haus";
        dto.Kurzanalyse.Wuensche[0].Prioritaet = 3;
        // Single requires exactly one goal of kind 'bu' for the first person.
        dto.Kurzanalyse.Personen[0].Ziele.Single(z => z.Art == "bu").Soll = 2000;
        return await Service.Save(dto);
    }

    [Fact]
    public async Task Save_stores_the_protocol_its_appointments_topics_and_short_analysis()
    {
        var dto = await Gespeichert();
        var termin = Assert.Single(dto.Termine);
        Assert.True(termin.ID > 0);
        Assert.Equal([100m, 101m], termin.TeilnehmerIDs);
        Assert.Equal((1m, 2m, "0170 1"), (Assert.Single(termin.ThemenIDs), termin.Beisitzer, termin.SMS));
        Assert.Equal(3, Connection.ExecuteEx("SELECT Teilnehmer FROM BER_Termin", null));
        Assert.Equal((GPThemenstatus.Analysiert, GPThemenstatus.Frei, "<p>Notiz</p>"), (dto.Themenstatus[1], dto.Themenstatus[2], dto.Notizen));

        // Loading the saved ID as adviser 1 is expected to find the protocol, hence the
        // null-forgiving operator.
        var geladen = (await Service.Load(dto.BeratungsID, 1))!;
        Assert.Equal(("Haus", 3), (geladen.Kurzanalyse.Wuensche[0].Beschreibung, geladen.Kurzanalyse.Wuensche[0].Prioritaet));
        Assert.Equal(2000m, geladen.Kurzanalyse.Personen[0].Ziele.Single(z => z.Art == "bu").Soll);

        // a second save changes the appointment and the wish in place
        geladen.Termine[0].Ort = "Ring 1, 10115 Berlin";
        geladen.Kurzanalyse.Wuensche[0].Beschreibung = "Wohnung";
        // The second save must change rows in place: afterwards there is still one wish row and
        // two goal rows, and the appointment keeps its single entry.
        geladen = await Service.Save(geladen);
        Assert.Equal("Ring 1, 10115 Berlin", Assert.Single(geladen.Termine).Ort);
        Assert.Equal("Wohnung", Connection.ExecuteEx("SELECT Wunsch FROM ZieleWuensche", null));
        Assert.Equal((1, 2), (Connection.ExecuteEx("SELECT COUNT(*) FROM ZieleWuensche", null), Connection.ExecuteEx("SELECT COUNT(*) FROM Versorgungsziele", null)));

        // an appointment that another adviser of the client stored saves unchanged
        Connection.ExecuteNonQuery("UPDATE BER_Termin SET Berater=2");
        // After the appointment is reassigned to employee 2 directly in the table, a load and save
        // by employee 1 must keep Berater 2 rather than reject or overwrite it.
        Assert.Equal(2m, Assert.Single((await Service.Save((await Service.Load(dto.BeratungsID, 1))!)).Termine).Berater);
    }

    [Fact]
    public async Task Save_rejects_what_the_stored_protocol_does_not_hold()
    {
        var dto = await Service.FuerKunde(10, 1);
        // Each case makes one change to a freshly loaded copy and names the exact validation
        // message. ID 99 is an appointment that was never stored, and employee 2 is not an allowed
        // adviser. Anlass 8 fails the appointment-detail check. The SMS number differs from the
        // stored mobile number '0170 1'. Topic 7 is unknown, and customer 11 is not the protocol's
        // customer.
        var faelle = new (Action<GespraechsprotokollDto> Aendern, string Meldung)[]
        {
            (d => d.Termine.Add(new GPTerminDto { ID = 99, Berater = 1 }), "Dieser Termin gehört nicht zur Beratung."),
            (d => d.Termine.Add(new GPTerminDto { Berater = 2 }), "Bitte einen zulässigen Berater und Beisitzer auswählen."),
            (d => d.Termine.Add(new GPTerminDto { Berater = 1, Anlass = 8 }), "Bitte die Terminangaben prüfen (Ort und Anlass höchstens 200 Zeichen)."),
            (d => d.Termine.Add(new GPTerminDto { Berater = 1, Zeit = DateTime.Today.AddDays(3), SMS = "0170 9" }), "Eine SMS-Erinnerung benötigt eine vorhandene Mobilnummer und einen Termin mindestens einen Tag in der Zukunft."),
            (d => d.Themenstatus[7] = GPThemenstatus.Ausgewaehlt, "Unbekanntes Thema oder unbekannter Themenstatus."),
            (d => d.KundenID = 11, "Die Beratung gehört zu einem anderen Kunden."),
        };
        foreach (var (aendern, meldung) in faelle)
        {
            // Reloading for every case keeps one case's change from leaking into the next.
            var kopie = await Service.Load(dto.BeratungsID, 1);
            aendern(kopie!);
            Assert.Equal(meldung, (await Assert.ThrowsAsync<ValidationException>(() => Service.Save(kopie!))).Message);
        }
        // None of the rejected saves may leave an appointment behind.
        Assert.Equal(0, Connection.ExecuteEx("SELECT COUNT(*) FROM BER_Termin", null));
    }

    [Fact]
    public async Task Load_is_bound_to_the_client_of_the_login()
    {
        var dto = await Service.FuerKunde(10, 1);
        // An ID with no protocol gives null rather than an exception.
        Assert.Null(await Service.Load(dto.BeratungsID + 1, 1));
        // With the role moved to client 2, both Load and FuerKunde must refuse with
        // SecurityException.
        User.Current.Rollen[0].M = 2;
        await Assert.ThrowsAsync<SecurityException>(() => Service.Load(dto.BeratungsID, 1));
        await Assert.ThrowsAsync<SecurityException>(() => Service.FuerKunde(10, 1));
    }

    [Fact]
    public async Task Vorschlag_gives_a_proposal_of_the_customer_a_new_status()
    {
        // Contract 50 of the head has an open-ended 'Vorschlag' status from 2020, which makes it a
        // proposal of the customer with contribution 20.
        Connection.ExecuteNonQuery("""
            INSERT INTO Vertraege (ID, Kunden, Person, Beitrag, Zahlweise) VALUES (50, 10, 100, 20, 'm');
            INSERT INTO Vertragsstatus (Vertraege, Status, Datum, Gueltigbis) VALUES (50, 'Vorschlag', '01.01.2020', '31.12.9999');
            """);
        var dto = await Service.FuerKunde(10, 1);
        Assert.Equal(("Eva Meier", 20m), (Assert.Single(dto.Vorschlaege).VP, dto.Vorschlaege[0].Beitrag));
        // 'Vertrag' is rejected as a target status, while 'nzg' below is accepted.
        await Assert.ThrowsAsync<ValidationException>(() => Service.Vorschlag(dto.BeratungsID, new GPVorschlagsaenderung { VertragsID = 50, Status = "Vertrag" }));

        await Service.Vorschlag(dto.BeratungsID, new GPVorschlagsaenderung { VertragsID = 50, Status = "nzg" });
        // After the change the proposal list is empty, 'nzg' is the status valid today, and the
        // old 'Vorschlag' row now ends yesterday.
        Assert.Empty((await Service.Load(dto.BeratungsID, 1))!.Vorschlaege);
        Assert.Equal("nzg", Connection.ExecuteEx("SELECT Status FROM Vertragsstatus WHERE GETDATE() BETWEEN Datum AND Gueltigbis", null));
        Assert.Equal(DateTime.Today.AddDays(-1), Connection.ExecuteEx("SELECT Gueltigbis FROM Vertragsstatus WHERE Status='Vorschlag'", null));
    }

    [Fact]
    public async Task Druckdaten_fills_the_print_fields_of_one_appointment()
    {
        // Firmendetails names employee 2 as the specialist, who is printed as 'Ben Hahn'.
        Connection.ExecuteNonQuery("INSERT INTO Firmendetails (Kunden, Spezialist) VALUES (10, 2)");
        var dto = await Gespeichert();
        var d = Service.Druckdaten(dto, dto.Termine[0].ID);
        Assert.Equal("Ben Hahn", d["FirmaSpezialist"]);
        Assert.Equal(("Eva", "Jan", "15.06.1980", "und", "Nord", "Berg"), (d["HaushaltsvorstandVorname"], d["PartnerVorname"], d["HaushaltsvorstandGeburtsdatum"], d["Und"], d["MandantName"], d["FDLNachname"]));
        // Age is the difference in years, minus one before the 15 June birthday. For example, on 1
        // March 2025 it is 2025 - 1980 - 1 = 44.
        Assert.Equal(DateTime.Today.Year - 1980 - (DateTime.Today < new DateTime(DateTime.Today.Year, 6, 15) ? 1 : 0), Convert.ToInt32(d["HaushaltsvorstandAlter"]));
        // For a head born in 1980, the expected 2047 is 1980 + 67.
        Assert.Equal(2047, Convert.ToInt32(d["HaushaltsvorstandRentenjahr"]));
        // Participants are listed as head, partner, adviser and co-adviser. The place prints only
        // the city 'Hof' of the appointment's place.
        Assert.Equal(("Eva Meier, Jan Meier, Anna Berg, Ben Hahn", "Hof", GPTerminDto.Anlassnamen[1]), (d["ProtokollGespraechsteilnehmerPdf"], d["ProtokollOrt"], d["Anlass"]));
        // Topic 1 (Kfz-Haftpflicht) was set to Analysiert and added to the appointment, so both of
        // its fields read 'Ja'. Topic 2 (Berufsunfähigkeit) reads 'Nein'.
        Assert.Equal(("Ja", "Ja", "Nein"), (d["KfzHaftpflichtBeratung"], d["KfzHaftpflichtSA"], d["BerufsunfaehigkeitBeratung"]));
        Assert.Equal(("Haus", 3), (d["Immobilie"], d["PrioritaetImmobilie"]));
        // An appointment ID that is not in the DTO throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => Service.Druckdaten(dto, dto.Termine[0].ID + 1));
    }

    [Fact]
    public async Task Druckdaten_prints_the_sums_and_gaps_of_the_short_analysis()
    {
        // The head has net income 3000 and expenses 1000 + 500 + 290 = 1790.
        Connection.ExecuteNonQuery("INSERT INTO Einnahmen (Person, EI_EinkNetto_pm) VALUES (100, 3000); INSERT INTO Ausgaben (Person, AU_WohnenSum, AU_KinderSum, AU_MobilitaetSum) VALUES (100, 1000, 500, 290)");
        var dto = await Gespeichert();
        var k = dto.Kurzanalyse;
        var bu = k.Personen[0].Ziele.Single(z => z.Art == "bu");
        (bu.Ist, bu.Beitrag, k.Vermoegen[0].Wert, k.Verbindlichkeiten[0].Wert) = (200, 50, 5000, 1000);
        var d = Service.Druckdaten(dto, dto.Termine[0].ID);
        // Liquidity is 3000 - 1790 = 1210, and net assets are 5000 - 1000 = 4000. The bu gap is
        // Soll 2000 - Ist 200 = 1800, and EinkommenBudget0 equals the goal's Beitrag of 50.
        Assert.Equal((3000m, 1790m, 1210m, 4000m, 1800m, 50m), (d["EinnahmenSumme"], d["AusgabenSumme"], d["Liquiditaet"], d["Nettovermoegen"], d["buLuecke0"], d["EinkommenBudget0"]));
    }

    [Fact]
    public async Task DmsSpeichern_stores_the_pdf_with_its_relation_to_the_protocol()
    {
        var dto = await Service.FuerKunde(10, 1);
        byte[] pdf = [37, 80, 68, 70];
        decimal id = await Service.DmsSpeichern(dto, "Protokoll", pdf);
        Assert.Equal(pdf, Connection.ExecuteEx("SELECT Content FROM DMS_Dokument WHERE ID=@ID", null, "@ID", id));
        // The stored hash is expected to be 64 bytes long.
        Assert.Equal(64, ((byte[])Connection.ExecuteEx("SELECT Hash FROM DMS_Dokument", null)!).Length);
        // The relation row links the document to the protocol, with Relation 'BER_Beratung' and
        // Pointer equal to BeratungsID.
        Assert.Equal((decimal)dto.BeratungsID, Connection.ExecuteEx("SELECT Pointer FROM DMS_Relation WHERE Relation='BER_Beratung' AND Dokument=@ID", null, "@ID", id));
        // A DTO that claims customer 11 is refused with SecurityException.
        dto.KundenID = 11;
        await Assert.ThrowsAsync<SecurityException>(() => Service.DmsSpeichern(dto, "Protokoll", pdf));
    }

    [Fact]
    public async Task FakeGPService_answers_with_its_sample_protocol()
    {
        var fake = new FakeGPService();
        // The fake answers Load(3, 1) with protocol 3 of client 1, and FuerKunde with a protocol
        // that can be changed.
        Assert.Equal((3, 1m, true), ((await fake.Load(3, 1))!.BeratungsID, (await fake.Load(3, 1))!.MandantenID, (await fake.FuerKunde(10, 1))!.KannAendern));
        Assert.Equal(1m, await fake.DmsSpeichern(new GespraechsprotokollDto(), "", []));
    }
}
