/*
 * Checks contracts of the investment and savings lines through VertragsService on the rows
 * VertragsTest seeds. The constructor adds one product per line, and Neu builds a filled contract
 * of the matching DTO type for it. Felder projects a line's own fields into one comparable value,
 * so what was sent can be compared with what Update returns and what GetSingle reloads. Aendern
 * changes a saved contract, while Verdorben plants one value that the line's validation must
 * refuse, keyed by field name. Depot positions and loading several line types at once get their
 * own tests.
 */
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Shared;
using BJ.DB;
using Xunit;
using Status = Alnolin.Agenta.Vertrag.VertragsstatusDto.Vertragsstatus;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>Contracts of the investment and savings lines: mandates (VM, DVM), depots with positions (DEP), loans (FIZ, BSD),
/// building savings (BSV), participations (BET), the funds (over FondsDto) and the interest products (over ZinsprodukteDto).</summary>
public class VertragAnlageTests : VertragsTest
{
    static readonly string[] Fonds = ["AF", "DF", "GF", "MF", "RF", "SF", "ETF", "GMF", "KRF"];
    static readonly string[] Zins = ["BAR", "FG", "FWP", "KAS", "KTO", "PF", "SPA", "TG"];
    /// <summary>
    /// The order of Sparten fixes the product IDs: a line's index plus 100.
    /// </summary>
    static readonly string[] Sparten = [.. new[] { "VM", "DVM", "DEP", "FIZ", "BSD", "BSV", "BET" }, .. Fonds, .. Zins];
    /// <summary>
    /// D1 and D2 are the two fixed dates reused in the line fields; D2 lies after D1.
    /// </summary>
    static readonly DateTime D1 = new(2025, 3, 1), D2 = new(2026, 6, 30);

    public VertragAnlageTests()
    {
        // Each line gets one product of company 3 whose Sparte and long name are both the line
        // code; for example DEP at index 2 becomes product 102.
        for (int i = 0; i < Sparten.Length; i++)
            Connection.ExecuteNonQueryEx("INSERT INTO Produkte (ID, Sparte, Langbezeichnung, Gesellschaften) VALUES (@ID, @S, @S, 3)", null, "@ID", 100 + i, "@S", Sparten[i]);
    }

    /// <summary>A new contract of the line, with the line's own fields.</summary>
    static VertragsDto Neu(string sparte)
    {
        // Fund and interest lines are built by reflection from the type named after the code in
        // the DTO assembly. A code whose type is missing, or does not derive from FondsDto or
        // ZinsprodukteDto, fails here.
        VertragsDto v = sparte switch
        {
            "VM" => new VMDto { Datenverwendung = D1, Kommunikation = D2 },
            "DVM" => new DVMDto { Datenverwendung = D1 },
            "DEP" => new DEPDto
            {
                VN2 = 22, Ausgabeaufschlag = 2.5m, Rendite = 4.25m, Verwendungszweck = "Alter", SonstVerw = "Reise", Lfd_Beitrag = 100, Lfd_Zahlweise = Zahlweisen.Monatlich,
                Auszahlungsplan_LiquiVon = D1, Auszahlungsplan_LiquiBis = D2, Fristigkeit = 2,
                DepPositionen = [new() { WKN = "A0B1C2", ISIN = "DE000A0B1C23", Name = "Welt", Anteile = 10.5m, Anteilspreis = 99.1234m, Waehrung = "EUR", Wert = 1040.79m, WertDatum = D1 },
                                 new() { WKN = "X1", Name = "Europa", Anteile = 3, Wert = 300, WertDatum = D1 }],
            },
            "FIZ" => Kredit(new FIZDto()),
            "BSD" => Kredit(new BSDDto()),
            "BSV" => new BSVDto { SparZiel = 50000, Baupraemie = true, VWL = false, Zinssatz = 0.5m, MinSparLeistung = 40, AktWert = 1200.5m, Zuteilung = D2, KostenKonto = 12, Verwendungszweck = "Haus", Darlehnzins = 1.75m, AktWertper = D1, KostenAbschl = 500, KostenSonst = 3, Fristigkeit = 3 },
            "BET" => new BETDto { Verwendungszweck = "Solar", Steuerfrei = true, SonstVerw = "Park", Rentenauszahlung = 150.25m, Fristigkeit = 1 },
            _ when Fonds.Contains(sparte) => Fond((FondsDto)Activator.CreateInstance(typeof(AFDto).Assembly.GetType($"Alnolin.Agenta.Vertrag.{sparte}Dto")!)!),
            _ => Zinsprodukt((ZinsprodukteDto)Activator.CreateInstance(typeof(BARDto).Assembly.GetType($"Alnolin.Agenta.Vertrag.{sparte}Dto")!)!),
        };
        (v.VertraegeKID, v.VNID, v.ProduktID, v.GesellschaftsId, v.AV1ID) = (20, 21, 100 + Array.IndexOf(Sparten, sparte), 3, 1);
        (v.Beginndatum, v.EndeDatum, v.Antragsdatum) = (new DateTime(2025, 1, 1), new DateTime(2035, 1, 1), new DateTime(2024, 12, 1));
        (v.Zahlweise, v.Beitrag, v.Einheiten, v.Vertragsstatus) = (Zahlweisen.Monatlich, 50, 1, Status.Antrag);
        // Every contract gets the same shared fields: customer 20, policyholder 21, the line's
        // product, company 3, adviser 1, status Antrag and a contribution of 50.
        return v;
    }

    static T Kredit<T>(T v) where T : VertragsDto
    {
        // Through dynamic, the same assignments serve both FIZDto and BSDDto; a property missing
        // on either type fails only at run time.
        dynamic k = v;
        (k.Auszahlung, k.KreditSumme, k.Nominal, k.ZinsFest, k.TilgSatz, k.TilgBeginn, k.TilgPauseVon, k.TilgPauseBis) = (D1, 200000m, 3.25m, true, 2m, D1, D1, D2);
        (k.Auszahlungssumme, k.Zinssatz, k.ZinsFestZeit, k.Zum, k.TilgVerrechnung, k.Restschuld, k.DisagioTyp, k.Verwendung) = (195000m, 3.4m, 10, D2, "monatlich", 180000m, "linear", "Hauskauf");
        (k.KostenKontoSonstige, k.KostenKonto, k.Disagio, k.RatenPa) = (250m, 5m, 1500m, 12m);
        return v;
    }

    /// <summary>
    /// The fund's own company 9 differs from the contract's company 3, so the later read can tell
    /// the two apart.
    /// </summary>
    static FondsDto Fond(FondsDto f)
    {
        (f.Gesellschaften, f.Vertragsnummer, f.Ausgabeauf, f.AnteilPreis, f.Anlageart, f.Riester, f.VWL, f.BeitragBis, f.WKN, f.ISIN) = (9, "F-1", 5, 101.123456m, "Aktien", true, false, D2, "A1B2C3", "LU0000000001");
        (f.AnlAktDatum, f.AnlAktWert, f.Kontokosten, f.Verwendungszweck, f.AnzAnteile, f.Kaufkurs, f.Zinssatz, f.Fristigkeit) = (D1, 5000.5m, 25, "Rente", 49.5m, 98.765432m, 6.5m, 3);
        return f;
    }

    static ZinsprodukteDto Zinsprodukt(ZinsprodukteDto z)
    {
        (z.Anlageart, z.Riester, z.VWL, z.Spardauer, z.AktWert, z.Zinssatz, z.Zinsfest, z.Nominal, z.SparZiel) = ("Festgeld", false, true, 5, 10000, 2.75m, true, false, 20000);
        (z.SparWunsch, z.BonusArt, z.BonusArtEnde, z.BonusHoehe, z.BonusHoeheProz, z.KostenKonto, z.Verwendungszweck, z.Fristigkeit) = (150, true, false, 300, 1.5m, 4.5m, "Auto", 1);
        return z;
    }

    /// <summary>Changes some of the line's own fields.</summary>
    static void Aendern(VertragsDto v)
    {
        // Sets some fields to null, zero or a negative value, so the save must write these changes
        // and not just keep the old values.
        switch (v)
        {
            case VMDto m: (m.Datenverwendung, m.Kommunikation) = (null, D1); break;
            case DVMDto m: (m.Datenverwendung, m.Kommunikation) = (D2, D1); break;
            case DEPDto d:
                (d.Rendite, d.Lfd_Zahlweise, d.Fristigkeit) = (-1.5m, Zahlweisen.Jaehrlich, 4);
                // Removes the second position, changes the first and adds one without an ID, so a
                // single save has to delete, update and insert positions.
                d.DepPositionen.RemoveAll(p => p.WKN == "X1");
                (d.DepPositionen[0].Anteile, d.DepPositionen[0].Wert) = (11, 1100);
                d.DepPositionen.Add(new() { WKN = "NEU", Name = "Asien", Anteile = 1, Wert = 50, WertDatum = D2 });
                break;
            case FIZDto f: (f.Restschuld, f.TilgSatz, f.Disagio, f.ZinsFest) = (170000, 2.5m, null, false); break;
            case BSDDto b: (b.Restschuld, b.TilgSatz, b.Disagio, b.ZinsFest) = (170000, 2.5m, 0, false); break;
            case BSVDto b: (b.AktWert, b.Baupraemie, b.Fristigkeit) = (1800, false, null); break;
            case BETDto b: (b.Rentenauszahlung, b.Steuerfrei, b.Fristigkeit) = (175, null, 2); break;
            case FondsDto f: (f.AnlAktWert, f.AnzAnteile, f.Riester, f.WKN, f.Fristigkeit) = (6000, 50.25m, null, "Z9", 1); break;
            case ZinsprodukteDto z: (z.AktWert, z.Zinsfest, z.BonusArtEnde, z.Anlageart, z.Fristigkeit) = (10250, false, null, "Tagesgeld", 2); break;
        }
    }

    /// <summary>The line's own fields of a contract, to compare what was sent with what reads back.</summary>
    static object Felder(VertragsDto v) => v switch
    {
        VMDto m => (m.Datenverwendung, m.Kommunikation),
        DVMDto m => (m.Datenverwendung, m.Kommunikation),
        DEPDto d => (d.VN2, d.Ausgabeaufschlag, d.Rendite, d.Verwendungszweck, d.SonstVerw, d.Lfd_Beitrag, d.Lfd_Zahlweise, d.Auszahlungsplan_LiquiVon, d.Auszahlungsplan_LiquiBis, d.Fristigkeit,
            string.Join("; ", d.DepPositionen.OrderBy(p => p.WKN).Select(p => $"{p.ID} {p.WKN} {p.ISIN} {p.Name} {p.Anteile:0.####} {p.Anteilspreis:0.####} {p.Waehrung} {p.Wert:0.####} {p.WertDatum:d}"))),
        FIZDto or BSDDto => KreditFelder(v),
        BSVDto b => (b.SparZiel, b.Baupraemie, b.VWL, b.Zinssatz, b.MinSparLeistung, b.AktWert, b.Zuteilung, b.KostenKonto, b.Verwendungszweck, b.Darlehnzins, b.AktWertper, b.KostenAbschl, b.KostenSonst, b.Fristigkeit),
        BETDto b => (b.Verwendungszweck, b.Steuerfrei, b.SonstVerw, b.Rentenauszahlung, b.Fristigkeit),
        FondsDto f => (f.Gesellschaften, f.Vertragsnummer, f.Ausgabeauf, f.AnteilPreis, f.Anlageart, f.Riester, f.VWL, f.BeitragBis, f.WKN, f.ISIN, f.AnlAktDatum, f.AnlAktWert, f.Kontokosten, f.Verwendungszweck, f.AnzAnteile, f.Kaufkurs, f.Zinssatz, f.Fristigkeit),
        ZinsprodukteDto z => (z.Anlageart, z.Riester, z.VWL, z.Spardauer, z.AktWert, z.Zinssatz, z.Zinsfest, z.Nominal, z.SparZiel, z.SparWunsch, z.BonusArt, z.BonusArtEnde, z.BonusHoehe, z.BonusHoeheProz, z.KostenKonto, z.Verwendungszweck, z.Fristigkeit),
        _ => throw new ArgumentException(v.GetType().Name),
    };

    /// <summary>
    /// The casts give every element of the tuple a fixed nullable type, so the loan fields compare
    /// like the other lines' tuples.
    /// </summary>
    static object KreditFelder(dynamic k) => ((DateTime?)k.Auszahlung, (decimal?)k.KreditSumme, (decimal?)k.Nominal, (bool?)k.ZinsFest, (decimal?)k.TilgSatz, (DateTime?)k.TilgBeginn, (DateTime?)k.TilgPauseVon, (DateTime?)k.TilgPauseBis,
        (decimal?)k.Auszahlungssumme, (decimal?)k.Zinssatz, (int?)k.ZinsFestZeit, (DateTime?)k.Zum, (string?)k.TilgVerrechnung, (decimal?)k.Restschuld, (string?)k.DisagioTyp, (string?)k.Verwendung,
        (decimal?)k.KostenKontoSonstige, (decimal?)k.KostenKonto, (decimal?)k.Disagio, (decimal?)k.RatenPa);

    /// <summary>
    /// One theory case per line in Sparten.
    /// </summary>
    public static TheoryData<string> Linien => [.. Sparten];

    [Theory, MemberData(nameof(Linien))]
    public async Task A_contract_of_the_line_is_created_loaded_and_saved_with_its_own_fields(string sparte)
    {
        var neu = Neu(sparte);
        var c = await svc.Update(neu);
        // Update returns the concrete DTO type of the line, not a base type.
        Assert.IsType(neu.GetType(), c);
        Assert.Equal((sparte, Status.Antrag, 50m), (c.Sparte, c.Vertragsstatus, c.Beitrag));
        Assert.Equal(Felder(neu), Felder(c));
        // The reloaded contract must match what was sent as well, so no field is lost on the round
        // trip through the database.
        Assert.Equal(Felder(neu), Felder((await svc.GetSingle(c.Id))!));

        Aendern(c);
        c.Beitrag = 60;
        // The second save is an update of the same contract; its ID stays the same.
        var s = await svc.Update(c);
        Assert.Equal(60m, s.Beitrag);
        Assert.Equal(Felder(c), Felder(s));
        Assert.Equal(Felder(c), Felder((await svc.GetSingle(c.Id))!));
    }

    /// <summary>
    /// Each case pairs a line with the Key that its ValidationException must carry.
    /// </summary>
    public static TheoryData<string, string> Ungueltig => new()
    {
        { "VM", "Datenverwendung" }, { "DVM", "Kommunikation" }, { "DEP", "Ausgabeaufschlag" }, { "DEP", "Depotposition" }, { "DEP", "Anteile" }, { "FIZ", "Nominalzins" },
        { "BSD", "Auszahlungssumme" }, { "BSV", "Guthabenzins" }, { "BET", "SonstVerw" }, { "AF", "Kurs" }, { "KRF", "ISIN" }, { "KTO", "Anlagebezeichnung" }, { "TG", "Bonushöhe in Prozent" },
    };

    /// <summary>Puts a value into the contract that the line's validation refuses under the field name.</summary>
    static VertragsDto Verdorben(VertragsDto v, string feld)
    {
        // Case order matters: the named DEP, fund and interest cases come before their catch-all
        // cases. For example DEP with Anteile passes over the first two DEP cases and sets five
        // decimal places on the first position.
        switch (v, feld)
        {
            case (VMDto m, _): m.Datenverwendung = new DateTime(1700, 1, 1); break;
            case (DVMDto m, _): m.Kommunikation = new DateTime(1700, 1, 1); break;
            case (DEPDto d, "Ausgabeaufschlag"): d.Ausgabeaufschlag = 100; break;
            // A position without a value is refused under Depotposition, not under the field's own
            // name.
            case (DEPDto d, "Depotposition"): d.DepPositionen[1].Wert = null; break;
            case (DEPDto d, _): d.DepPositionen[0].Anteile = 0.12345m; break;
            case (FIZDto f, _): f.Nominal = 100_000_000; break;
            case (BSDDto b, _): b.Auszahlungssumme = 10_000_000_000; break;
            case (BSVDto b, _): b.Zinssatz = -1; break;
            case (BETDto b, _): b.SonstVerw = new string('x', 31); break;
            // Seven decimal places are refused under Kurs, while Fond itself saves six.
            case (FondsDto f, "Kurs"): f.AnteilPreis = 1.1234567m; break;
            case (FondsDto f, _): f.ISIN = new string('X', 21); break;
            case (ZinsprodukteDto z, "Anlagebezeichnung"): z.Anlageart = new string('x', 31); break;
            case (ZinsprodukteDto z, _): z.BonusHoeheProz = 1.125m; break;
        }
        return v;
    }

    [Theory, MemberData(nameof(Ungueltig))]
    public async Task An_invalid_contract_of_the_line_is_refused_on_creation_and_on_saving_and_nothing_of_it_is_written(string sparte, string feld)
    {
        // A refused creation writes nothing: the Vertraege table stays empty.
        Assert.Equal(feld, (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(Verdorben(Neu(sparte), feld)))).Key);
        Assert.Equal(0, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Vertraege", null)!);

        var c = await svc.Update(Neu(sparte));
        var vorher = Felder(c);
        c.Beitrag = 70;
        // The planted value and the changed contribution go in one save, so the refusal must drop
        // both.
        Assert.Equal(feld, (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(Verdorben(c, feld)))).Key);
        var l = (await svc.GetSingle(c.Id))!;
        // The reload still shows contribution 50 and the earlier fields, so nothing of the refused
        // save was written.
        Assert.Equal((50m, vorher), (l.Beitrag, Felder(l)));
    }

    [Fact]
    public async Task A_depot_without_payment_interval_reads_back_as_unknown_and_keeps_the_positions_of_the_saved_list()
    {
        // A depot saved with Unbekannt reads Unbekannt back and keeps both of its positions.
        var neu = (DEPDto)Neu("DEP");
        neu.Lfd_Zahlweise = Zahlweisen.Unbekannt;
        var d = (DEPDto)await svc.Update(neu);
        var andere = (DEPDto)await svc.Update(Neu("DEP"));
        Assert.Equal((Zahlweisen.Unbekannt, 2), (d.Lfd_Zahlweise, d.DepPositionen.Count));

        // the depot's own positions missing from the list are deleted; a position of another depot in it is changed nowhere
        var vorher = Felder(andere);
        (d.Lfd_Zahlweise, d.DepPositionen) = (Zahlweisen.UNDEFINED, [andere.DepPositionen[0]]);
        // The other depot's position is changed in memory only; the assertion at 440 shows the
        // database copy stays as it was.
        andere.DepPositionen[0].Wert = 1;
        d = (DEPDto)await svc.Update(d);
        // UNDEFINED is stored as Unbekannt, too. The depot's own two positions were missing from
        // the list and are deleted, and the foreign position is not added to it.
        Assert.Equal((Zahlweisen.Unbekannt, 0), (d.Lfd_Zahlweise, d.DepPositionen.Count));
        Assert.Equal(vorher, Felder((await svc.GetSingle(andere.Id))!));

        // without a position list (null) the depot is saved and its positions stay
        (andere.Rendite, andere.DepPositionen) = (5, null!);
        // A null position list leaves the stored positions alone while Rendite is still saved.
        var gespeichert = (DEPDto)await svc.Update(andere);
        Assert.Equal((5m, 2), (gespeichert.Rendite, gespeichert.DepPositionen.Count));
    }

    [Fact]
    public async Task Funds_and_interest_products_of_several_lines_load_together_each_as_its_own_type()
    {
        var ids = new List<decimal>();
        foreach (var s in new[] { "AF", "ETF", "BAR", "TG", "BSV" })
            ids.Add((await svc.Update(Neu(s))).Id);

        // One Get over IDs of different lines returns each contract as its own DTO type.
        var l = await svc.Get([.. ids]);
        // Looks each result up by ID, so the check does not depend on the order Get returns.
        Assert.Equal(["AFDto", "ETFDto", "BARDto", "TGDto", "BSVDto"], ids.Select(id => l.Single(v => v.Id == id).GetType().Name));
        // The fund keeps its own company 9 and the interest product keeps its rate, so line fields
        // are not mixed up when read together.
        Assert.Equal((9m, 2.75m), (((FondsDto)l.Single(v => v is AFDto)).Gesellschaften, ((ZinsprodukteDto)l.Single(v => v is TGDto)).Zinssatz));
    }
}
