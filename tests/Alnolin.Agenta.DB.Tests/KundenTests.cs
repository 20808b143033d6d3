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
        Assert.Equal(("1", "Interessent", 1m), (h.Nummer, h.Status, h.KBID));
        Assert.Empty(h.Personen);

        h.Personen.Add(Person("Erika"));
        h.Adresse = new Adresse { Strasse = "Gartenweg", Hausnummer = "5", Postleitzahl = "80331", Ort = "München", Landeskennzeichen = "D" };
        var k = (HaushaltsDto)await s.Update(h);

        Assert.Equal("Muster", Connection.ExecuteEx("SELECT Name FROM Kunden WHERE ID=@ID", null, "@ID", k.Id));
        Assert.Equal("München", k.Adresse.Ort);
        var p = Assert.Single(k.Personen);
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
        Assert.Equal((Prios.Rendite, Anlagementalitaeten.Wachstum, 60, 40, 0), (p.AMRuhestand!.Prioritaet, p.AMRuhestand.Anlagementalitaet, p.AMRuhestand.Europa, p.AMRuhestand.Asien, p.AMRuhestand.Weltweit));
        Assert.Equal((10, 200000m), (p.Vermoegensziele[VermoegensZiel.ZielArt.Immobilie].Anlagehorizont, p.Vermoegensziele[VermoegensZiel.ZielArt.Immobilie].KreditBetrag));
        Assert.Equal((true, 1.7m), (p.Risiken!.Raucher, p.Risiken.Groesse));

        p.Vorname = "Erika Maria";
        p.Einnahmen.NettoMonatlich = 2600;
        p.Steuern.Steuerklasse = 3;
        p.Konten.Add(new BankDto { IBAN = "DE89370400440532013000", Bank = "Commerzbank" });
        p.Vermoegensziele.Clear();
        var k2 = await s.Update(k);
        var p2 = Assert.Single(k2.Personen);
        Assert.Equal(("Erika Maria", 2600m, 3, 2), (p2.Vorname, p2.Einnahmen!.NettoMonatlich, p2.Steuern!.Steuerklasse, p2.Konten.Count));
        Assert.Empty(p2.Vermoegensziele);
        Assert.Equal(1, Convert.ToInt32(Connection.ExecuteEx("SELECT COUNT(*) FROM Einnahmen", null)));
    }
}
