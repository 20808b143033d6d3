/*
 * Tests create, load, save and refuse life and pension contracts (the lines listed in Sparten)
 * through svc.Update and svc.GetSingle. Each line has a case from Fall: a builder that fills
 * common fields through Neu, a change that alters some of the line's own fields, and a projection
 * that turns those fields into comparable tuples and strings. The round-trip theory checks the
 * projection after creation and again after a save. Other tests break one validation rule per case
 * and check that no row reaches Vertraege, VersLV, FLVZusaetze or versFRS. The remaining tests
 * cover risks, fund positions and Riester and company-pension data.
 */
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Shared;
using BJ.DB;
using Xunit;
using Status = Alnolin.Agenta.Vertrag.VertragsstatusDto.Vertragsstatus;
using Riester = Alnolin.Agenta.Vertrag.FrvRvDto.FoerderungRiester.Foerderungsberechtigungen;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>Contracts of the life and pension lines: created (Update with Id 0), loaded and saved through their DetailsCreator paths.</summary>
public class VertragLebenTests : VertragsTest
{
    /// <summary>
    /// The position in this array fixes each line's product ID as 30 plus the index, so Neu and the
    /// Produkte rows inserted by the constructor must use the same order.
    /// </summary>
    static readonly string[] Sparten = ["BLV", "FRS", "FRV", "KLV", "RLV", "EUV", "GFV", "SG", "BV", "GRV", "FLV", "Beamtenversorgung", "Versorgungswerk"];
    public VertragLebenTests()
    {
        // Inserts one product row per line for company 3 in a single statement; for example "FRS"
        // at index 1 becomes (31, 'FRS', 'Tarif FRS', 3).
        Connection.ExecuteNonQuery("INSERT INTO Produkte (ID, Sparte, Langbezeichnung, Gesellschaften) VALUES " + string.Join(",", Sparten.Select((s, i) => $"({30 + i}, '{s}', 'Tarif {s}', 3)")));
    }

    /// <summary>
    /// Fills the fields common to every contract, so each Fall case only sets the fields of its own
    /// line.
    /// </summary>
    static T Neu<T>(T v) where T : VertragsDto
    {
        // Takes the line name from the DTO type name by dropping its last three characters: FRVDto
        // gives "FRV" and BeamtenversorgungDto gives "Beamtenversorgung". The case-insensitive
        // lookup below turns that name into the product ID, for example "FRV" at index 2 gives 32.
        var sparte = typeof(T).Name[..^3];
        (v.VertraegeKID, v.VNID, v.ProduktID, v.GesellschaftsId, v.AV1ID) = (20, 21, 30 + Array.FindIndex(Sparten, s => s.Equals(sparte, StringComparison.OrdinalIgnoreCase)), 3, 1);
        (v.Beginndatum, v.EndeDatum, v.Antragsdatum) = (new DateTime(2025, 1, 1), new DateTime(2045, 1, 1), new DateTime(2024, 12, 1));
        (v.Zahlweise, v.Beitrag, v.Einheiten, v.Vertragsstatus, v.Policenummer) = (Zahlweisen.Monatlich, 99.5m, 1, Status.Antrag, "LV-1");
        // Returns the same instance it was given, so the initializer in each Fall case and these
        // common values end up on one object.
        return v;
    }

    /// <summary>
    /// Builds a fund position named "Fonds " plus its WKN; the usage is Freifonds unless another
    /// one is passed.
    /// </summary>
    static FLVZusaetze Fonds(string wkn, decimal anteil, FLVZusaetze.eFondsnutzung n = FLVZusaetze.eFondsnutzung.Freifonds) => new() { WKN_ISIN = wkn, Wertpapiername = "Fonds " + wkn, Anteil = anteil, Fondsnutzung = n };
    /// <summary>
    /// Turns a fund list into one string sorted by WKN, so lists read back in another order still
    /// compare equal; for example one position gives "A0RPWH/Fonds A0RPWH/60.00/Freifonds".
    /// </summary>
    static string Fonds(IEnumerable<FLVZusaetze> l) => string.Join(";", l.OrderBy(f => f.WKN_ISIN).Select(f => $"{f.WKN_ISIN}/{f.Wertpapiername}/{f.Anteil:0.00}/{f.Fondsnutzung}"));
    /// <summary>
    /// Builds a BUZ with the given pension and fixed values for every other field, so a test can
    /// vary only the pension.
    /// </summary>
    static BUZ Buz(decimal rente) => new() { Rente = rente, Beruf = "Tischler", Gruppe = "2", Beitragsanteil = 12.5m, Risikozeit = new DateTime(2050, 1, 1), Leistungszeit = new DateTime(2052, 1, 1) };
    /// <summary>
    /// B and L copy a BUZ or a linked-lives record into a value tuple, so Assert.Equal compares the
    /// contents and not the references; null stays null, so a removed record also compares.
    /// </summary>
    static object? B(BUZ? b) => b is null ? null : (b.Rente, b.Beruf, b.Gruppe, b.Beitragsanteil, b.Risikozeit, b.Leistungszeit);
    static object? L(VerbundeneLeben? l) => l is null ? null : (l.VN, l.VP, l.BeguenstigtTod);

    /// <summary>Per line: a new contract with its own fields, a change of them, and the fields compared.</summary>
    static (Func<VertragsDto> Neu, Action<VertragsDto> Aendern, Func<VertragsDto, object> Felder) Fall(string sparte) => sparte switch
    {
        "BLV" => (() => Neu(new BLVDto { Versicherungssumme = 500_000, Selbstbeteiligung = 250, Risikoorte = [1, 2] }),
            v => { var d = (BLVDto)v; (d.Versicherungssumme, d.Risikoorte) = (600_000, [2, 3]); },
            v => v is BLVDto d ? (d.Versicherungssumme, d.Selbstbeteiligung, string.Join(",", d.Risikoorte.Order())) : v),
        "FRS" => (() => Neu(new FRSDto { Versicherungssumme = 300_000, VersichertesRisiko = 2, AnzMitarbeiterVollzeit = 5, AnzMitarbeiterTeilzeit = 1, Jahresumsatz = 1_000_000, Selbstbehalt = 150, Bedingungswerk = "ARB 24", WeiterePrivatRS_GF = "GF privat", AnzahlPKW = 3, AnzahlLKW = 1, AnzahlAnhaenger = 0, Inkassodienstleistung = true, RechtsberatungTelefonisch = false, Betriebsarten = [4, 5] }),
            v => { var d = (FRSDto)v; (d.VersicherungssummeUnbegrenzt, d.Versicherungssumme, d.AnzahlPKW, d.Betriebsarten) = (true, null, 4, [5]); },
            v => v is FRSDto d ? (d.Versicherungssumme, d.VersicherungssummeUnbegrenzt, d.VersichertesRisiko, d.AnzMitarbeiterVollzeit, d.Jahresumsatz, d.Bedingungswerk, d.WeiterePrivatRS_GF, d.AnzahlPKW, d.Inkassodienstleistung, d.RechtsberatungTelefonisch, string.Join(",", d.Betriebsarten.Order())) : v),
        "FRV" => (() => Neu(new FRVDto
        {
            VP = 21, BeguenstigtTod = 22, Foerderungsart = FrvRvDto.Foerderungsarten.Riester, Riester = new() { Foerderungsberechtigt = Riester.SelbstPartner, Beitragsbestimmung = 2 },
            BeginnZahlung = 50, GarRente = 700, Rendite = 3.5m, Verwendungszweck = "Alter", BUZAktiv = true, BUZ = Buz(900),
            FreieFonds = [Fonds("A0RPWH", 60)], Wertsicherungsfonds = [Fonds("WS0001", 40, FLVZusaetze.eFondsnutzung.Wertsicherungsfonds)],
        }),
            v => { var d = (FRVDto)v; (d.GarRente, d.FreieFonds[0].Anteil, d.Riester!.Foerderungsberechtigt, d.BUZAktiv, d.BUZ) = (750, 55, Riester.UeberEhepartner, false, null); d.Wertsicherungsfonds.Clear(); },
            v => v is FRVDto d ? (d.Foerderungsart, d.Riester?.Foerderungsberechtigt, d.Riester?.Beitragsbestimmung, d.VP, d.BeguenstigtTod, d.BeginnZahlung, d.GarRente, d.Rendite, d.Verwendungszweck, d.BUZAktiv, B(d.BUZ), Fonds(d.FreieFonds), Fonds(d.Wertsicherungsfonds)) : v),
        "KLV" => (() => Neu(new KLVDto
        {
            VersPerson = 21, BeguenstigtTod = 22, Foerderungsart = KLVDto.Foerderungsarten.BAV, BeginnZahlung = 100, VersSumme = 50_000, BruttoBeitrag = 80, UZV = true, UZVSumme = 10_000,
            BAV = new() { Durchfuehrungsweg = KLVDto.FoerderungBAV.Durchfuehrungswege.Direktzusage, Finanzierungdurch = "AG", Anspruch_AR = 400, Fondsname = "F1", Hybridprodukt = true },
            BUZ = true, BUZ_Rente = 600, BUZ_Befreiung = true, BUZ_Risikozeit = new DateTime(2050, 1, 1), Ueberschuss = "Bonus", Verwendungszweck = "Alter",
        }),
            v => { var d = (KLVDto)v; (d.Foerderungsart, d.BAV, d.VersSumme, d.BUZ, d.BUZ_Rente, d.BUZ_Befreiung, d.BUZ_Risikozeit) = (KLVDto.Foerderungsarten.Riester, null, 55_000, false, null, null, null); d.Riester = new() { Aufbauphase = true }; },
            v => v is KLVDto d ? (d.Foerderungsart, d.BAV is { } b ? (b.Durchfuehrungsweg, b.Finanzierungdurch, b.Anspruch_AR, b.Fondsname, b.Hybridprodukt) : (object?)null, d.Riester is { } r ? (r.Foerderungsberechtigt, r.Beitragsbestimmung, r.Aufbauphase, r.BeginnZahlung) : (object?)null,
                d.VersPerson, d.BeguenstigtTod, d.BeginnZahlung, d.VersSumme, d.BruttoBeitrag, d.UZV, d.UZVSumme, (d.BUZ, d.BUZ_Rente, d.BUZ_Befreiung, d.BUZ_Risikozeit), d.Ueberschuss, d.Verwendungszweck) : v),
        "RLV" => (() => Neu(new RLVDto
        {
            VP = 21, BeguenstigtTod = 22, VersSumme = 100_000, BruttoBeitrag = 15.5m, AnzahlKinder = 2, TFVerlauf = "linear", Ueberschuss = "Verrechnung", Foerderungsart = "Privat", FondsName = "", FondsTyp = "",
            Verwendungszweck = "Kredit", RentenDynamik = 0, BUZ = Buz(500), VerbundeneLeben = new() { VN = 21, VP = 22, BeguenstigtTod = 21 }, VerssummeDD = 50_000,
        }),
            v => { var d = (RLVDto)v; (d.VersSumme, d.BUZ, d.VerbundeneLeben) = (120_000, null!, null!); },
            v => v is RLVDto d ? (d.VP, d.BeguenstigtTod, d.VersSumme, d.BruttoBeitrag, d.AnzahlKinder, d.TFVerlauf, d.Ueberschuss, d.Foerderungsart, d.Verwendungszweck, B(d.BUZ), L(d.VerbundeneLeben), d.VerssummeDD) : v),
        "EUV" => (() => Neu(new EUVDto { Versperson = 21, BruttoBeitrag = 30, Tarifart = 2, BUZLst = new DateTime(2050, 1, 1), BUZRente = 1200, BUZRisiko = 10, BUZGruppe = "B", BUZBeruf = "Koch", Rentensteigerung = 2, Ueberschuss = "Bonus" }),
            v => { var d = (EUVDto)v; (d.BUZRente, d.Tarifart) = (1300, 3); },
            v => v is EUVDto d ? (d.Versperson, d.BruttoBeitrag, d.Tarifart, d.BUZLst, d.BUZRente, d.BUZRisiko, d.BUZGruppe, d.BUZBeruf, d.Rentensteigerung, d.Ueberschuss) : v),
        "GFV" => (() => Neu(new GFVDto
        {
            VP = 21, BruttoBeitrag = 45, LeistungBis = new DateTime(2055, 1, 1), Rente = 1500, Risikozuschlag = 5, Risikogruppe = "1", Beruf = "Arzt", Rendite = 4.25m, FondsTyp = "Aktien",
            Investmentguthaben = 12_000.5m, InvestmentguthabenVom = new DateTime(2025, 6, 30), Ueberschussverwendung = "Fonds", Positionen = [Fonds("DE0001", 100)],
        }),
            v => { var d = (GFVDto)v; (d.Rente, d.Positionen[0].Anteil) = (1600, 70); d.Positionen.Add(Fonds("DE0002", 30)); },
            v => v is GFVDto d ? (d.VP, d.BruttoBeitrag, d.LeistungBis, d.Rente, d.Risikozuschlag, d.Risikogruppe, d.Beruf, d.Rendite, d.FondsTyp, d.Investmentguthaben, d.InvestmentguthabenVom, d.Ueberschussverwendung, Fonds(d.Positionen)) : v),
        "SG" => (() => Neu(new SGDto
        {
            VP1 = 21, BeguenstigtTod = 22, BruttoBeitrag = 20, GarRente = 300, TFVerlauf = "fallend", AnzahlKinder = 1, RentenDynamik = 1, VersSumme = 80_000, Ueberschuss = "Bonus", UZV = true, UZV_Summe = 5000,
            BUZ = Buz(700), VerbundeneLeben = new() { VN = 21, VP = 22, BeguenstigtTod = 21 },
        }),
            v => { var d = (SGDto)v; (d.GarRente, d.VerbundeneLeben, d.UZV) = (350, null!, false); },
            v => v is SGDto d ? (d.VP1, d.BeguenstigtTod, d.BruttoBeitrag, d.GarRente, d.TFVerlauf, d.AnzahlKinder, d.RentenDynamik, d.VersSumme, d.Ueberschuss, d.UZV, d.UZV_Summe, B(d.BUZ), L(d.VerbundeneLeben)) : v),
        "BV" => (() => Neu(new BVDto { VPID = 21, VP = "Max Muster", Tarifart = 1, BruttoBeitrag = 25, BUZLst = new DateTime(2050, 1, 1), BUZRente = 800, BUZBeruf = "Pilot", BUZGruppe = "3", BUZRisiko = 15, Ueberschuss = "Bar", Rentensteigerung = 1 }),
            v => { var d = (BVDto)v; (d.VPID, d.VP, d.BUZRente) = (22, "Erika Muster", 850); },
            v => v is BVDto d ? (d.VPID, d.VP, d.Tarifart, d.BruttoBeitrag, d.BUZLst, d.BUZRente, d.BUZBeruf, d.BUZGruppe, d.BUZRisiko, d.Ueberschuss, d.Rentensteigerung) : v),
        "GRV" => (() => Neu(new GRVDto
        {
            RADatumVon = new DateTime(2020, 1, 1), Rente = 1100, Rentenart = "Altersrente", DatumVon = "01.2020", Entgeltpunkte = 30.5m, VolleErwerbsminderungsrente = 900, HalbeErwerbsminderungsrente = 450,
            KleineWitwenrente = 300, GrosseWitwenrente = 600, Halbwaisenrente = 100, EMBUWartezeiterfuellt = "ja", EinzahlungenBis = "2040", Rentenanpasssungssatz1 = 2.5m, RABemerkung = "Bescheid 2024",
        }),
            v => { var d = (GRVDto)v; (d.Rente, d.KleineWitwenrente, d.RentenKuenftig) = (1200, 350, 1500); },
            v => v is GRVDto d ? (d.VNID, d.RADatumVon, d.Rente, d.Rentenart, d.DatumVon, d.Entgeltpunkte, d.VolleErwerbsminderungsrente, d.HalbeErwerbsminderungsrente, (d.KleineWitwenrente, d.GrosseWitwenrente, d.Halbwaisenrente, d.RentenKuenftig), d.EMBUWartezeiterfuellt, d.EinzahlungenBis, d.Rentenanpasssungssatz1, d.RABemerkung) : v),
        "FLV" => (() => Neu(new FLVDto
        {
            Versperson = 21, BeguenstigtTod = 22, Foerderungsart = "Privat", TFSumme = 20_000, Dynamik = 3, BUZ = true, BUZ_Rente = 400, BUZ_Beitragsbefreiung = true, BUZ_Risikozuschlag = 10,
            FondsTyp = "Misch", FondsName = "Global", Rendite = 5, UZV = 1, Verwendungszweck = "Rente", BeginnZahlung = 25, Fonds = [Fonds("LU0001", 50), Fonds("LU0002", 50)],
        }),
            v => { var d = (FLVDto)v; (d.TFSumme, d.Fonds) = (25_000, []); },
            v => v is FLVDto d ? (d.Versperson, d.BeguenstigtTod, d.Foerderungsart, d.TFSumme, d.Dynamik, (d.BUZ, d.BUZ_Rente, d.BUZ_Beitragsbefreiung, d.BUZ_Risikozuschlag), d.FondsTyp, d.FondsName, d.Rendite, d.UZV, d.Verwendungszweck, d.BeginnZahlung, Fonds(d.Fonds)) : v),
        "Beamtenversorgung" => (() => Neu(new BeamtenversorgungDto { Person = 21, Laufbahn = "gehoben", Besoldungsalter = 45, Altersgrenze = 67, Besoldungsordnung = "A", Besoldungsgruppe = 11, RuhegehaltMonatlich = 3000, JahreVollzeit = 20, JahreTeilzeit = 5, JahreTeilzeitSatz = 0.5m, POBemerkung = "Stand 2024" }),
            v => { var d = (BeamtenversorgungDto)v; (d.RuhegehaltMonatlich, d.Laufbahn) = (3200, "höher"); },
            v => v is BeamtenversorgungDto d ? (d.Person, d.Laufbahn, d.Besoldungsalter, d.Altersgrenze, d.Besoldungsordnung, d.Besoldungsgruppe, d.RuhegehaltMonatlich, d.JahreVollzeit, d.JahreTeilzeit, d.JahreTeilzeitSatz, d.POBemerkung) : v),
        "Versorgungswerk" => (() => Neu(new VersorgungswerkDto { Person = 21, Nummer = "VW-1", Versorgungswerke = 5, Art = "Ärzte", Monatsrente = 2500, AbDatum = new DateTime(2050, 1, 1), BisDatum = new DateTime(2070, 1, 1), Beitrag = 900, KleineWitwenrente = 700, Bemerkung = "b", POBemerkung = "p", Memo = "m" }),
            v => { var d = (VersorgungswerkDto)v; (d.Monatsrente, d.Memo) = (2600, "neu"); },
            v => v is VersorgungswerkDto d ? (d.Person, d.Nummer, d.Versorgungswerke, d.Art, d.Monatsrente, d.AbDatum, d.BisDatum, d.Beitrag, d.KleineWitwenrente, d.Bemerkung, d.POBemerkung, d.Memo) : v),
        _ => throw new ArgumentException(sparte),
    };

    /// <summary>
    /// One theory case per entry of Sparten, so a line added there also needs a case in Fall and a
    /// Produkte row.
    /// </summary>
    public static TheoryData<string> Linien => [.. Sparten];

    [Theory, MemberData(nameof(Linien))]
    public async Task A_contract_of_the_line_reads_back_what_was_created_and_what_was_saved(string sparte)
    {
        // Fall throws ArgumentException for a name it does not know, which fails the case before
        // anything is written.
        var (neu, aendern, felder) = Fall(sparte);
        var v = neu();
        // v has Id 0, so Update creates the contract and returns the stored state.
        var erstellt = await svc.Update(v);
        // Expects the first contract of the test to get Id 1, the line to come from the product
        // row, and customer 21 to read back as "Max Muster".
        Assert.Equal((1m, sparte, "Max Muster"), (erstellt.Id, erstellt.Sparte, erstellt.VN));
        // The projection returns the object itself when the type does not match, so a wrong DTO
        // type fails here instead of throwing a cast exception.
        Assert.Equal(felder(v), felder(erstellt));

        // Loads the contract again so that the change is applied to what was read back and not to
        // the instance that was sent.
        var geladen = (await svc.GetSingle(erstellt.Id))!;
        aendern(geladen);
        // Changes a common field together with the line's own fields, so the save path is checked
        // for both.
        geladen.Beitrag = 120;
        var gespeichert = await svc.Update(geladen);
        Assert.Equal(120m, gespeichert.Beitrag);
        Assert.Equal(felder(geladen), felder(gespeichert));
        // Fails if the change in Fall does not alter any compared field, which would let the
        // save-path assertion above pass without testing anything.
        Assert.NotEqual(felder(v), felder(gespeichert));
    }

    /// <summary>
    /// VPRisiken is read through dynamic because it does not belong to VertragsDto; only the lines
    /// in the InlineData below are used with it.
    /// </summary>
    static Risiken? R(VertragsDto v) => ((dynamic)v).VPRisiken;

    /// <summary>
    /// These three lines are the ones this test expects to carry insured-person risks.
    /// </summary>
    [Theory, InlineData("FRV"), InlineData("EUV"), InlineData("BV")]
    public async Task The_insured_persons_risks_stay_linked_to_the_contract_on_create_and_on_save(string sparte)
    {
        // Risks are set before the first Update, so the create path must store them and link them
        // to the new contract.
        var v = Fall(sparte).Neu();
        ((dynamic)v).VPRisiken = new Risiken { Raucher = true };
        // The null-conditional turns missing risks into null, and Assert.True then fails on that
        // null.
        Assert.True(R(await svc.Update(v))?.Raucher);

        // risks given to a saved contract that had none
        var ohne = await svc.Update(Fall(sparte).Neu());
        ((dynamic)ohne).VPRisiken = new Risiken { Motorradfahrer = true };
        // This contract was saved without risks, so the update path must create the risk record
        // and link it, not only update an existing one.
        Assert.True(R(await svc.Update(ohne))?.Motorradfahrer);
    }

    /// <summary>Per rule, named by the field key its refusal names: the line and the change that breaks the rule (the pension checks of ValidateFrvRv that RV tests already are left out).</summary>
    static readonly Dictionary<string, (string Sparte, Action<VertragsDto> Brechen)> Regeln = new()
    {
        ["Beitragsdynamik"] = ("FRV", v => ((FRVDto)v).Dynamik = 2.5m),
        ["Rente"] = ("FRV", v => ((FRVDto)v).BUZ!.Rente = -1),
        ["Fondsposition 2"] = ("FRV", v => ((FRVDto)v).Wertsicherungsfonds[0].Anteil = 10_000),
        ["Zusage Witwenrente"] = ("KLV", v => ((KLVDto)v).BAV!.Anspruch_HR = 1.005m),
        ["BU-Beitragsanteil"] = ("KLV", v => ((KLVDto)v).BUZ_Beitragsanteil = -1),
        ["BeguenstigtTod"] = ("RLV", v => ((RLVDto)v).BeguenstigtTod = 21),
        ["Überschuss"] = ("EUV", v => ((EUVDto)v).Ueberschuss = new string('x', 31)),
        ["Bruttobeitrag"] = ("BV", v => ((BVDto)v).BruttoBeitrag = 25.1234m),
        ["Risikozuschlag (GFV)"] = ("GFV", v => ((GFVDto)v).Risikozuschlag = 5.5m),
        ["Rendite"] = ("GFV", v => ((GFVDto)v).Rendite = 1000),
        ["Verlauf"] = ("SG", v => ((SGDto)v).TFVerlauf = new string('x', 31)),
        ["Todesfallbezug"] = ("FLV", v => ((FLVDto)v).BeguenstigtTod = 21),
        ["Risikozuschlag (FLV)"] = ("FLV", v => ((FLVDto)v).BUZ_Risikozuschlag = 2.5m),
        ["Versicherungssumme"] = ("FRS", v => ((FRSDto)v).VersicherungssummeUnbegrenzt = true),
        ["AnzahlPKW"] = ("FRS", v => ((FRSDto)v).AnzahlPKW = -1),
    };

    /// <summary>
    /// Keys carry a suffix such as " (GFV)" only where the same field key occurs for two lines,
    /// because dictionary keys must be unique.
    /// </summary>
    public static TheoryData<string> RegelNamen => [.. Regeln.Keys];

    /// <summary>
    /// Counts the rows of a table; the result of ExecuteEx is cast to int.
    /// </summary>
    int Anzahl(string tabelle) => (int)Connection.ExecuteEx($"SELECT COUNT(*) FROM {tabelle}", null)!;

    [Theory, MemberData(nameof(RegelNamen))]
    public async Task A_contract_breaking_a_rule_of_its_line_is_refused_and_nothing_of_it_is_written(string regel)
    {
        // Each rule gives the line to build and the change that breaks the rule.
        var (sparte, brechen) = Regeln[regel];
        var v = Fall(sparte).Neu();
        brechen(v);
        var e = await Assert.ThrowsAsync<ValidationException>(() => svc.Update(v));
        // Removes the suffix before comparing, for example "Risikozuschlag (FLV)" is compared as
        // "Risikozuschlag".
        Assert.Equal(regel.Split(" (")[0], e.Key);
        // All four tables stay empty, so the refusal came before any row of the contract, its life
        // details, its fund positions or its FRS details was written.
        Assert.Equal((0, 0, 0, 0), (Anzahl("Vertraege"), Anzahl("VersLV"), Anzahl("FLVZusaetze"), Anzahl("versFRS")));
    }

    /// <summary>
    /// Checks that a refused save of an existing contract does not change the stored contract.
    /// </summary>
    [Fact]
    public async Task A_refused_save_leaves_the_stored_contract_and_its_fund_positions_as_they_were()
    {
        // Creates a valid GFV contract with one position of 100 percent and Rente 1500.
        var g = (GFVDto)await svc.Update(Fall("GFV").Neu());
        (g.Rente, g.Positionen[0].Anteil) = (1700, 12.345m);
        // The Anteil 12.345 breaks the rule for the first position, even though the Rente change
        // on the same object is valid.
        Assert.Equal("Fondsposition 1", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(g))).Key);
        var geladen = (GFVDto)(await svc.GetSingle(g.Id))!;
        // Reading 1500 and the single position with 100 shows that neither the contract row nor
        // the positions were changed.
        Assert.Equal((1500m, 100m), (geladen.Rente, geladen.Positionen.Single().Anteil));

        // Without a position list (null) the stored positions stay; the position keeps its key.
        var id = geladen.Positionen[0].ID;
        (geladen.Rente, geladen.Positionen) = (1800, null!);
        // With Positionen null the save leaves the stored positions alone, so the single position
        // still has the ID read before the save.
        var gespeichert = (GFVDto)await svc.Update(geladen);
        Assert.Equal((1800m, id), (gespeichert.Rente, gespeichert.Positionen.Single().ID));
    }

    /// <summary>
    /// Checks that Riester data and company-pension fields are stored only for their funding type
    /// and path.
    /// </summary>
    [Fact]
    public async Task Riester_and_company_pension_data_are_kept_only_for_their_funding_type_and_path()
    {
        // Riester data of a contract funded otherwise are not stored.
        var frv = (FRVDto)Fall("FRV").Neu();
        // Private funding while the Riester data from the FRV case is still set on the object.
        frv.Foerderungsart = FrvRvDto.Foerderungsarten.Private;
        frv = (FRVDto)await svc.Update(frv);
        // The returned contract has no Riester data, so the data was dropped rather than stored
        // next to the other funding type.
        Assert.Equal((FrvRvDto.Foerderungsarten.Private, (FrvRvDto.FoerderungRiester?)null), (frv.Foerderungsart, frv.Riester));
        // The Riester column in VersLV is NULL, so the data was not written to the database
        // either.
        Assert.Equal(DBNull.Value, Connection.ExecuteEx("SELECT LV_RiesterBerecht FROM VersLV WHERE LV_PoliceRef=@ID", null, "@ID", frv.Id));

        // Company pension (bAV = BAV): only the fields of the chosen path are read back.
        (frv.Foerderungsart, frv.BAV) = (FrvRvDto.Foerderungsarten.bAV, new() { Durchfuehrungsweg = FrvRvDto.FoerderungBAV.Durchfuehrungswege.Direktversicherung_40b, Pauschsteuer = true, PauschSteuerzahlt = "AG", Anspruch_AR = 300 });
        // The contract is saved with the funding type written as bAV.
        frv = (FRVDto)await svc.Update(frv);
        // Funding type bAV reads back as BAV. Anspruch_AR (300) reads back as null because it is
        // not kept for the Direktversicherung_40b path, while the fields for the Pauschsteuer are
        // kept.
        Assert.Equal((FrvRvDto.Foerderungsarten.BAV, FrvRvDto.FoerderungBAV.Durchfuehrungswege.Direktversicherung_40b, true, "AG", (decimal?)null),
            (frv.Foerderungsart, frv.BAV!.Durchfuehrungsweg, frv.BAV.Pauschsteuer, frv.BAV.PauschSteuerzahlt, frv.BAV.Anspruch_AR));

        // The KLV case starts as BAV with a Direktzusage, so switching the path shows which of its
        // fields survive.
        var klv = (KLVDto)Fall("KLV").Neu();
        (klv.Foerderungsart, klv.BAV!.Durchfuehrungsweg, klv.BAV.GespaltenesBezugsrecht) = (KLVDto.Foerderungsarten.bAV, KLVDto.FoerderungBAV.Durchfuehrungswege.Unterstuetzungskasse, true);
        klv = (KLVDto)await svc.Update(klv);
        // On the Unterstuetzungskasse path only Finanzierungdurch "AG" stays; Anspruch_AR 400,
        // Fondsname "F1" and GespaltenesBezugsrecht true read back as null.
        Assert.Equal((KLVDto.Foerderungsarten.BAV, KLVDto.FoerderungBAV.Durchfuehrungswege.Unterstuetzungskasse, "AG", (decimal?)null, (string?)null, (bool?)null),
            (klv.Foerderungsart, klv.BAV!.Durchfuehrungsweg, klv.BAV.Finanzierungdurch, klv.BAV.Anspruch_AR, klv.BAV.Fondsname, klv.BAV.GespaltenesBezugsrecht));
    }
}
