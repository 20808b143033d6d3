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
        User.Current.Rollen.Add(new Rolle { T = Rolle.Typen.Mandanten, M = 1 });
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

    GPService Service => new(Connection, Options, User);

    [Fact]
    public async Task FuerKunde_creates_the_protocol_once_and_Load_reads_it()
    {
        var dto = await Service.FuerKunde(10, 1);
        Assert.Equal((10m, 1m, true, "K10", "Eva Meier"), (dto.KundenID, dto.MitarbeiterID, dto.KannAendern, dto.Kundennummer, dto.VollerName));
        Assert.Equal((await Service.FuerKunde(10, 1)).BeratungsID, dto.BeratungsID);
        Assert.Equal(["Eva Meier", "Jan Meier"], dto.Personen.Select(p => p.Name));
        Assert.Equal(["Weg 5, 12345 Hof", "Ring 1, 10115 Berlin"], dto.BesondereOrte);
        Assert.Equal(([1m], [1m, 2m]), (dto.Berater.Keys.ToList(), dto.Beisitzer.Keys.Order().ToList()));
        Assert.Equal(GPThemenstatus.Frei, dto.Themenstatus[2]);
        Assert.Equal("Eigenheim", Assert.Single(dto.Kurzanalyse.Wuensche).Name);
        Assert.Equal(2, dto.Kurzanalyse.Personen.Count);
    }
}
