using System.Data;
using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Shared;
using Alnolin.DMS.Shared;
using Alnolin.Fib4.Shared;
using BJ.DB;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>Customers: households and companies with their persons, details, documents and memberships.</summary>
public class KundenTests : ServiceTest
{
    /// <summary>
    /// A new service on each call, sharing one Connection and User, so saves from one are seen by
    /// the next.
    /// </summary>
    KundenService Service() => new(Connection, Options, new RisikenService(Connection), User);

    static Fib4PersonenDto Person(string vorname) => new()
    {
        Art = Personenarten.Kunde, Vorname = vorname, Name = "Muster", Geburtsdatum = new DateTime(1980, 5, 1), Geschlecht = Geschlecht.Weiblich,
        Familienstand = Familienstaende.Verheiratet,
        Konten = [new BankDto { IBAN = "DE02120300000000202051", BIC = "BYLADEM1001", Bank = "DKB", Inhaber = vorname + " Muster", Hauptbankverbindung = true }],
        Kommunikation = [new Kommunikation { Art = "Telefon", Nummer = "030 123", HasNewsletter = true, Haupteintrag = true }],
        Einnahmen = new Einnahmen { NettoMonatlich = 2500, BruttoMonatlich = 4000 },
        Ausgaben = new Ausgaben { Kaltmiete = 900, Kultur = 50, Sparvertraege = 100 },
        Steuern = new Steuern { Steuerklasse = 4, Finanzamt = "Berlin-Mitte" },
        Versorgungsziele = new VersorgungszieleDto { KVBeitrag = 12, Prios = { Ruhestand = 1 }, Ruhestand = { Jahr = 2045, RateMtl = 300 } },
        Wuensche = new WuenscheDto { PrioImmo = 2, Kosten = 1500.5m, KostenJahr = 2030 },
        EthOeko = new AMEthOekDto { Prio = 2, Ausschliesslich = true, BranchenPro = "Solar" },
        AMImmo = new AMImmoDto { Motive = 1, Risiko = true },
        AMVermoegen = new AMVermoegenDto { Einstellung = 3, NeueSituationen = 2 },
        AMRuhestand = new AMRuhestandDto { Prioritaet = Prios.Rendite, Anlagementalitaet = Anlagementalitaeten.Wachstum, Europa = 60, Asien = 40 },
        Vermoegensziele = { [VermoegensZiel.ZielArt.Immobilie] = new VermoegensZiel { Anlagehorizont = 10, ZielDatum = new DateTime(2035, 1, 1), KreditBetrag = 200000 } },
        Risiken = new Risiken { Raucher = true, Groesse = 1.7m },
    };

    [Fact]
    public async Task A_household_is_created_saved_with_its_persons_and_details_and_loaded_back()
    {
        var s = Service();
        var h = await s.CreateDefaultHaushalt();
        // A new household gets number "1", status "Interessent" and KBID 1, and has no persons
        // yet.
        Assert.Equal(("1", "Interessent", 1m), (h.Nummer, h.Status, h.KBID));
        Assert.Empty(h.Personen);

        h.Personen.Add(Person("Erika"));
        h.Adresse = new Adresse { Strasse = "Gartenweg", Hausnummer = "5", Postleitzahl = "80331", Ort = "München", Landeskennzeichen = "D" };
        var k = (HaushaltsDto)await s.Update(h);

        // The customer row takes its Name from the person's surname "Muster".
        Assert.Equal("Muster", Connection.ExecuteEx("SELECT Name FROM Kunden WHERE ID=@ID", null, "@ID", k.Id));
        Assert.Equal("München", k.Adresse.Ort);
        var p = Assert.Single(k.Personen);
        // Person.Key holds the id of the household's person.
        Assert.Equal(p.Id, k.Person.Key);
        Assert.Equal(("Erika", Geschlecht.Weiblich, Familienstaende.Verheiratet), (p.Vorname, p.Geschlecht, p.Familienstand));
        Assert.Equal(("DKB", true), (p.Konten.Single().Bank, p.Konten.Single().Hauptbankverbindung));
        Assert.Equal(("030 123", true, true), (p.Kommunikation.Single().Nummer, p.Kommunikation.Single().HasNewsletter, p.Kommunikation.Single().Haupteintrag));
        Assert.Equal((2500m, 900m, 50m, 100m), (p.Einnahmen!.NettoMonatlich, p.Ausgaben!.Kaltmiete, p.Ausgaben.Kultur, p.Ausgaben.Sparvertraege));
        Assert.Equal((4, "Berlin-Mitte"), (p.Steuern!.Steuerklasse, p.Steuern.Finanzamt));
        Assert.Equal((12m, 1, 2045, 300m), (p.Versorgungsziele!.KVBeitrag, p.Versorgungsziele.Prios.Ruhestand, p.Versorgungsziele.Ruhestand.Jahr, p.Versorgungsziele.Ruhestand.RateMtl));
        Assert.Equal((2, 1500.5m, 2030), (p.Wuensche!.PrioImmo, p.Wuensche.Kosten, p.Wuensche.KostenJahr));
        Assert.Equal((2, true, "Solar"), (p.EthOeko!.Prio, p.EthOeko.Ausschliesslich, p.EthOeko.BranchenPro));
        Assert.Equal((1, true), (p.AMImmo!.Motive, p.AMImmo.Risiko));
        Assert.Equal((3, 2), (p.AMVermoegen!.Einstellung, p.AMVermoegen.NeueSituationen));
        // Weltweit was never set and reads back as 0.
        Assert.Equal((Prios.Rendite, Anlagementalitaeten.Wachstum, 60, 40, 0), (p.AMRuhestand!.Prioritaet, p.AMRuhestand.Anlagementalitaet, p.AMRuhestand.Europa, p.AMRuhestand.Asien, p.AMRuhestand.Weltweit));
        Assert.Equal((10, 200000m), (p.Vermoegensziele[VermoegensZiel.ZielArt.Immobilie].Anlagehorizont, p.Vermoegensziele[VermoegensZiel.ZielArt.Immobilie].KreditBetrag));
        Assert.Equal((true, 1.7m), (p.Risiken!.Raucher, p.Risiken.Groesse));

        p.Vorname = "Erika Maria";
        p.Einnahmen.NettoMonatlich = 2600;
        p.Steuern.Steuerklasse = 3;
        p.Konten.Add(new BankDto { IBAN = "DE89370400440532013000", Bank = "Commerzbank" });
        // Clearing the goals must remove the stored ones on the next save.
        p.Vermoegensziele.Clear();
        var k2 = await s.Update(k);
        var p2 = Assert.Single(k2.Personen);
        Assert.Equal(("Erika Maria", 2600m, 3, 2), (p2.Vorname, p2.Einnahmen!.NettoMonatlich, p2.Steuern!.Steuerklasse, p2.Konten.Count));
        Assert.Empty(p2.Vermoegensziele);
        // There is still one Einnahmen row, so the second save updated the income row instead of
        // adding one.
        Assert.Equal(1, Convert.ToInt32(Connection.ExecuteEx("SELECT COUNT(*) FROM Einnahmen", null)));

        // stored costs with thousands separators in German or English style
        foreach (var (text, kosten) in new[] { ("1.500", 1500m), ("1,500.50", 1500.5m) })
        {
            // Kosten is read back from the text column ZW_KostenLeer. Both "1.500" and "1,500.50"
            // must parse, to 1500 and 1500.5.
            Connection.ExecuteNonQuery("UPDATE ZielWunsch SET ZW_KostenLeer=@T", "@T", text);
            Assert.Equal(kosten, Assert.Single((await s.GetSingle(h.Id)).Personen).Wuensche!.Kosten);
        }
    }

    [Fact]
    public async Task A_company_is_created_with_details_and_memberships_and_a_membership_is_deleted()
    {
        Connection.ExecuteNonQuery("INSERT INTO Rabattvereine (ID, Name) VALUES (1, 'Handwerk'), (2, 'Mittelstand')");
        // Rechtsformen holds only this row, so Rechtsform 1 exists and 7 below does not.
        Connection.ExecuteNonQuery("INSERT INTO Rechtsformen (Bezeichnung) VALUES ('GmbH')");
        var s = Service();
        var f = (Fib4FirmenDto)await s.CreateDefaultFirma();
        Assert.Equal(("Neue\u00ffFirma", "Interessent"), (f.Name, f.Status));
        // The company gets its own Person row; the check further down shows that row carries the
        // company name.
        Assert.True(f.Person > 0);

        f.Name = "Muster GmbH";
        f.Rechtsform = 1;
        f.Branche = FirmenDto.Gewerbebilanztypen.Handwerk;
        f.Taetigkeit = "Tischlerei";
        f.AnzahlMitarbeiter = 12;
        f.Tarifgebunden = true;
        f.BavDetails = new Fib4BAvDto { Durchfuehrungswege = 3, Durchdringung = 40, VLHoehe = 26.59m };
        f.Rabattvereinsmitgliedschaften = [new() { RabattvereinId = 1 }, new() { RabattvereinId = 2 }];
        f.Personen.Add(new Fib4PersonenDto { Art = Personenarten.Sonstige, Name = "Ansprech", Geburtsdatum = new DateTime(1970, 1, 1) });
        var g = (Fib4FirmenDto)await s.Update(f);

        Assert.Equal(("Muster GmbH", 1m, FirmenDto.Gewerbebilanztypen.Handwerk, "Tischlerei", 12, true), (g.Name, g.Rechtsform, g.Branche, g.Taetigkeit, g.AnzahlMitarbeiter, g.Tarifgebunden));
        Assert.Equal((3, 40, 26.59m), (g.BavDetails!.Durchfuehrungswege, g.BavDetails.Durchdringung, g.BavDetails.VLHoehe));
        Assert.Equal([1m, 2m], g.Rabattvereinsmitgliedschaften.Select(m => m.RabattvereinId));
        Assert.Equal("Ansprech", Assert.Single(g.Personen).Name);
        Assert.Equal("Muster GmbH", Connection.ExecuteEx("SELECT Name FROM Person WHERE ID=@ID", null, "@ID", g.Person));
        // GetBranchen lists the stored activities (Taetigkeit).
        Assert.Equal(["Tischlerei"], await s.GetBranchen());

        var erste = g.Rabattvereinsmitgliedschaften[0].Id;
        // DeleteRabattverein returns the id of the membership it deleted.
        Assert.Equal(erste, await s.DeleteRabattverein(g.Id, erste));
        Assert.Equal([2m], (await s.GetSingle(g.Id)).Rabattvereinsmitgliedschaften.Select(m => m.RabattvereinId));

        // a membership of another company is refused
        var andere = (Fib4FirmenDto)await s.CreateDefaultFirma();
        andere.Rabattvereinsmitgliedschaften = [new() { RabattvereinId = 1 }];
        andere = (Fib4FirmenDto)await s.Update(andere);
        var fremd = andere.Rabattvereinsmitgliedschaften[0].Id;
        // Unlike deleting details or persons, a membership of another company throws here instead
        // of being skipped.
        var e = await Assert.ThrowsAsync<ValidationException>(() => s.DeleteRabattverein(g.Id, fremd));
        Assert.Equal("Diese Mitgliedschaft gehört nicht zu diesem Unternehmen.", e.Message);
        // an unknown club and an unknown legal form are refused before anything is written
        g = (Fib4FirmenDto)await s.GetSingle(g.Id);
        g.Rabattvereinsmitgliedschaften.Add(new() { RabattvereinId = 9 });
        // Club 9 has no Rabattvereine row.
        Assert.Equal("Rabattvereinsmitgliedschaften.RabattvereinId", (await Assert.ThrowsAsync<ValidationException>(() => s.Update(g))).Key);
        // so is a club the company already has
        g.Rabattvereinsmitgliedschaften[1].RabattvereinId = 2;
        Assert.Equal("Rabattvereinsmitgliedschaften.RabattvereinId", (await Assert.ThrowsAsync<ValidationException>(() => s.Update(g))).Key);
        g.Rabattvereinsmitgliedschaften.RemoveAt(1);
        // Only legal form 1 exists.
        g.Rechtsform = 7;
        Assert.Equal("Rechtsform", (await Assert.ThrowsAsync<ValidationException>(() => s.Update(g))).Key);
    }

    [Fact]
    public async Task The_lists_come_from_their_tables()
    {
        Connection.ExecuteNonQuery("INSERT INTO Kundenstatus (Art) VALUES ('Kunde'), ('Interessent')");
        Connection.ExecuteNonQuery("INSERT INTO Betriebsarten (Bezeichnung) VALUES ('Handel'), ('Dienstleistung')");
        Connection.ExecuteNonQuery("INSERT INTO Rechtsformen (Bezeichnung) VALUES ('GmbH'), ('OHG')");
        Connection.ExecuteNonQuery("INSERT INTO Firmendetails (Kunden, Taetigkeit) VALUES (1, 'Zimmerei'), (2, NULL)");
        var s = Service();
        // GetStatus comes sorted by name.
        Assert.Equal(["Interessent", "Kunde"], await s.GetStatus());
        // Both dictionaries are keyed by table ID.
        Assert.Equal(new Dictionary<int, string> { [2] = "Dienstleistung", [1] = "Handel" }, await s.GetBetriebsarten());
        Assert.Equal(new Dictionary<int, string> { [1] = "GmbH", [2] = "OHG" }, await s.GetRechtsformen());
        // A NULL activity is listed as "" and sorts first.
        Assert.Equal(["", "Zimmerei"], await s.GetBranchen());
    }

    [Fact]
    public async Task Documents_cooperation_and_trust_center_flag_of_a_person_are_loaded_and_cooperation_is_deleted()
    {
        var s = Service();
        var h = await s.CreateDefaultHaushalt();
        h.Personen.Add(new Fib4PersonenDto { Art = Personenarten.Kunde, Name = "Muster", Vorname = "Max", Geburtsdatum = new DateTime(1975, 3, 3) });
        h = (HaushaltsDto)await s.Update(h);
        var pid = h.Personen[0].Id;
        var doc = Guid.NewGuid();
        Connection.ExecuteNonQuery("INSERT INTO DMS_Dokumente (Kennzeichen, Person, Dokumenttyp, Bezeichnung, Erstellt) VALUES (@G, @P, 8, 'Datenschutz', '01.02.2024')", "@G", doc, "@P", pid);
        // A refusal row whose validity runs to 9999 makes KundenhinweisAbgefehlt true below.
        Connection.ExecuteNonQuery("INSERT INTO Kundendatenabfehlungen (KundeID, Datum, Gueltigbis) VALUES (@K, '01.01.2000', '31.12.9999')", "@K", h.Id);

        var d = Assert.Single(await s.GetTypedDocs(pid));
        Assert.Equal((doc, Dokumenttyp.Datenschutz, "Datenschutz"), (d.Kennzeichen, d.Typ, d.Bezeichnung));

        // a document of another type is refused for the cooperation type
        var p = (Fib4PersonenDto)h.Personen[0];
        // The cooperation map is keyed by document type. The stored document's own type must match
        // the key, or the save is refused with Key "Zusammenarbeit".
        p.Zusammenarbeit![(long)Dokumenttyp.Maklervertrag] = doc;
        Assert.Equal("Zusammenarbeit", (await Assert.ThrowsAsync<ValidationException>(() => s.Update(h))).Key);
        p.Zusammenarbeit.Clear();
        p.Zusammenarbeit[(long)Dokumenttyp.Datenschutz] = doc;
        var k = await s.Update(h);
        Assert.Equal(doc.ToString(), k.Zusammenarbeit_Datenschutz);
        Assert.True(k.KundenhinweisAbgefehlt);
        Assert.Equal(1m, k.KBID);
        // GetZusammenarbeit gives the Guid upper-case, while the customer's property holds
        // Guid.ToString() lower-case.
        Assert.Equal(new Dictionary<Dokumenttyp, string> { [Dokumenttyp.Datenschutz] = doc.ToString().ToUpper() }, await s.GetZusammenarbeit(pid));

        // The delete returns the Guid of the removed document.
        Assert.Equal(doc, await s.DeleteZusammenarbeit(h.Id, pid, (long)Dokumenttyp.Datenschutz));
        Assert.Empty(await s.GetZusammenarbeit(pid));
        // A wrong customer id throws here instead of deleting nothing.
        await Assert.ThrowsAsync<ValidationException>(() => s.DeleteZusammenarbeit(h.Id + 1, pid, (long)Dokumenttyp.Datenschutz));
        // A row written straight into the table is read back into its matching property on the
        // customer.
        Connection.ExecuteNonQuery("INSERT INTO Zusammenarbeit (Person, Dokumenttyp, Kennzeichen) VALUES (@P, 12, @G)", "@P", pid, "@G", doc);
        Assert.Equal(doc.ToString(), (await s.GetSingle(h.Id)).Zusammenarbeit_VermittlervertragKrankenZahnKostEH);
    }

    [Fact]
    public async Task Details_and_persons_are_deleted_only_within_their_customer()
    {
        var s = Service();
        var h = await s.CreateDefaultHaushalt();
        h.Personen.Add(Person("Erika"));
        h.Personen.Add(new Fib4PersonenDto { Art = Personenarten.Kind, Name = "Muster", Vorname = "Kim", Geburtsdatum = new DateTime(2010, 1, 1) });
        h = (HaushaltsDto)await s.Update(h);
        var (erika, kim) = (h.Personen[0], h.Personen[1]);

        var user = User.Current;
        // Without a signed-in employee both deletes throw. The user is restored so the rest of the
        // test runs with rights.
        User.Current = null!;
        await Assert.ThrowsAsync<System.Security.SecurityException>(() => s.DeleteDetail(h.Id, erika.Id, "Konten", erika.Konten[0].ID));
        await Assert.ThrowsAsync<System.Security.SecurityException>(() => s.DeletePerson(h.Id, kim.Id));
        User.Current = user;
        // With a wrong customer id nothing is deleted and nothing is thrown.
        await s.DeleteDetail(h.Id + 1, erika.Id, "Konten", erika.Konten[0].ID);
        await s.DeleteDetail(h.Id, erika.Id, "Kommunikation", erika.Kommunikation[0].ID);
        // "Steuern" is not a deletable detail list.
        await Assert.ThrowsAsync<ArgumentException>(() => s.DeleteDetail(h.Id, erika.Id, "Steuern", 1));
        await s.DeletePerson(h.Id + 1, kim.Id);
        var k = await s.GetSingle(h.Id);
        // Only the communication delete within the right customer took effect.
        Assert.Equal((2, 1, 0), (k.Personen.Count, k.Personen[0].Konten.Count, k.Personen[0].Kommunikation.Count));

        await s.DeleteDetail(h.Id, erika.Id, "Konten", erika.Konten[0].ID);
        await s.DeletePerson(h.Id, kim.Id);
        k = await s.GetSingle(h.Id);
        Assert.Empty(Assert.Single(k.Personen).Konten);
    }

    [Fact]
    public async Task Without_a_signed_in_employee_no_customer_is_loaded()
    {
        var s = Service();
        var h = await s.CreateDefaultHaushalt();
        User.Current = null!;
        // Without a signed-in employee, reads give null or empty results instead of throwing.
        Assert.Null(await s.GetSingle(h.Id));
        Assert.Empty(await s.Get(h.Id, h.Id + 1));
    }

    [Fact]
    public async Task A_person_without_risk_entries_gets_no_risk_row()
    {
        var s = Service();
        var h = await s.CreateDefaultHaushalt();
        h.Personen.Add(new Fib4PersonenDto { Art = Personenarten.Kunde, Name = "Muster", Geburtsdatum = new DateTime(1980, 1, 1), Risiken = new Risiken() });
        await s.Update(h);
        // An empty Risiken object writes no row.
        Assert.Equal(0, Convert.ToInt32(Connection.ExecuteEx("SELECT COUNT(*) FROM Risiken", null)));
    }

    [Fact]
    public async Task An_id_without_a_customer_row_is_left_out()
    {
        var s = Service();
        var h = await s.CreateDefaultHaushalt();
        // 4711 has no customer row. GetSingle returns null and Get leaves it out.
        Assert.Null(await s.GetSingle(4711));
        Assert.Equal([h.Id], (await s.Get(4711, h.Id)).Select(k => k.Id));
    }

    [Fact]
    public async Task An_invalid_address_is_refused()
    {
        // The postcode "123" with country "D" is refused before the customer row is written. The
        // key is the nested path.
        var h = new HaushaltsDto { Adresse = new Adresse { Postleitzahl = "123", Ort = "Berlin", Landeskennzeichen = "D" } };
        var e = await Assert.ThrowsAsync<ValidationException>(() => Service().Update(h));
        Assert.Equal("Adresse.Postleitzahl", e.Key);
        Assert.Equal(0, Convert.ToInt32(Connection.ExecuteEx("SELECT COUNT(*) FROM Kunden", null)));
    }

    [Fact]
    public async Task The_fake_service_answers_with_its_samples()
    {
        var f = new FakeKundenService();
        Assert.Equal("Muster GmbH", ((FirmenDto)await f.GetSingle(1)).Name);
        // The fake answers with two households and then a company.
        Assert.Equal([typeof(HaushaltsDto), typeof(HaushaltsDto), typeof(Fib4FirmenDto)], (await f.Get()).Select(k => k.GetType()));
        // Update on the fake returns a company with no memberships.
        Assert.Empty(((Fib4FirmenDto)await f.Update(FirmenDto.Fake)).Rabattvereinsmitgliedschaften);
        Assert.Equal(4, (await f.GetZusammenarbeit(1)).Count);
    }

    [Fact]
    public async Task The_interaction_history_lists_contacts_contracts_service_orders_claims_and_consultations_newest_first()
    {
        var s = Service();
        var h = await s.CreateDefaultHaushalt();
        Connection.ExecuteNonQuery(@"INSERT INTO Mitarbeiter (ID, Nummer, Name, Vorname) VALUES (1, '100', 'Berater', 'Bernd');
            INSERT INTO Gesellschaften (ID, Name) VALUES (1, 'Allianz');
            INSERT INTO Produkte (ID, Nummer, Langbezeichnung) VALUES (1, 'P1', 'Hausrat');
            INSERT INTO Vertraege (ID, Kunden, Mitarbeiter, Produkte, Gesellschaften, Antragsnummer) VALUES (1, @K, 1, 1, 1, 'A-1');
            INSERT INTO Vertragsstatus (Vertraege, Status, Datum, Gueltigbis) VALUES (1, 'Vertrag', '01.03.2024', '31.12.9999');
            INSERT INTO Kundenbesuche (ID, Kunden, Mitarbeiter, Zeit, Grund) VALUES (1, @K, 1, '01.04.2024', 'Jahresgespräch');
            INSERT INTO Nacharbeiten (ID, Vertraege, Datum, Grundlang, Autor) VALUES (1, 1, '01.05.2024', 'Adressänderung', 1);
            INSERT INTO SB_Schaden (ID, Vertrag, Datum) VALUES (1, 1, '01.06.2024');
            INSERT INTO BER_Beratung (Kunde, Mitarbeiter) VALUES (@K, 1);
            INSERT INTO BER_Termin (Beratung, Zeit, Anlass) VALUES (1, '01.07.2024', 'Altersvorsorge')", "@K", h.Id);

        var i = await s.GetInteraktionshistorie(h.Id);
        // Newest first by date: consultation July, claim June, service order May, visit April,
        // contract March.
        Assert.Equal(["Protokoll", "Schaden", "Serviceauftrag", "Kundenkontakt", "Vertrag"], i.Select(x => x.Art));
        // Every entry names employee 1 as "Vorname Name", with his number and id.
        Assert.All(i, x => Assert.Equal(("Bernd Berater", "100", 1m), (x.Mitarbeiter, x.MitarbeiterNr, x.MID)));
        Assert.Equal("Altersvorsorge", i[0].Beschreibung);
        // Company, product and "(Nummer)" run together, then two spaces, the application number,
        // and the resubmission text for a contract without one.
        Assert.Equal("AllianzHausrat (P1)  A-1 Wiedervorlage: nicht gesetzt", i[4].Beschreibung);
        // A visit links to its edit page by visit id.
        Assert.Equal("/vip2/agenta/KundenbesuchBearbeiten.asp?KB=1", i[3].Link);
    }
}
