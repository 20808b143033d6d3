/*
 * Runs every line in Sparten through create, load and save against the database that VertragsTest
 * sets up, with one product row per line. Neu builds a contract of the line's own DTO type with
 * the common fields set, and Aendern changes it. Felder reduces a contract to a comparable array
 * of its own values and the common values, so each assertion compares the sent and returned
 * objects by value. Product IDs come from Produkt, which ties each contract to the product row the
 * constructor inserted for its line.
 */
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Shared;
using BJ.DB;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>Contracts of the accident lines (GUV, PUV), the private health lines (KVA, KVB, KVV, KVZ, KPZ, KVP) and the lines
/// without details (DL, WS, SV, 041, IMO, MI, SO, IF): created (Update with Id 0), loaded and saved.</summary>
public class VertragUnfallKrankenTests : VertragsTest
{
    /// <summary>
    /// The order fixes the product IDs through Produkt, so adding or moving an entry shifts the IDs
    /// of the lines after it.
    /// </summary>
    static readonly string[] Sparten = ["GUV", "PUV", "KVA", "KVB", "KVV", "KVZ", "KPZ", "KVP", "DL", "WS", "SV", "041", "IMO", "MI", "SO", "IF"];
    /// <summary>
    /// Feeds the theory, so it runs once for each of the 16 lines.
    /// </summary>
    public static TheoryData<string> Linien => new(Sparten);
    public VertragUnfallKrankenTests()
    {
        // Inserts one product per line with company 3, the same GesellschaftsId that Neu sets on
        // every contract.
        for (int i = 0; i < Sparten.Length; i++)
            Connection.ExecuteNonQuery("INSERT INTO Produkte (ID, Sparte, Langbezeichnung, Gesellschaften) VALUES (@ID, @Sparte, 'Tarif', 3)", null, "@ID", Produkt(Sparten[i]), "@Sparte", Sparten[i]);
    }

    /// <summary>
    /// The product ID of a line is 100 plus its index, so GUV gives 100, KVA gives 102 and IF gives
    /// 115.
    /// </summary>
    static decimal Produkt(string sparte) => 100 + Array.IndexOf(Sparten, sparte);

    /// <summary>A new contract of the line with its own fields set.</summary>
    static VertragsDto Neu(string sparte)
    {
        // GUV, PUV and KVP get their own fields filled. Other lines starting with K are created
        // empty by reflection from the type named after the line, so KVA gives KVADto. All
        // remaining lines, 041 among them, become a plain VertragsDto.
        VertragsDto v = sparte switch
        {
            "GUV" => new GUVDto { RueckGew = 1, BasisInv = 50000, VollInv = 100000, Progression = 225, Todesfall = 10000, Uebergang = 2000, KosmOp = 5000, SofortLst = 1000, Bergung = 3000, Kur = 1500,
                KHTG = 20, Genesung = 10, KTG = 15, KTGKarenz = 42, Rente = 800, ErheblicheGebrechen = 1, RoomingLeistung = 30, Haushaltshilfegeld = 12.5m, BeguenstigtID = 22, VerspersonID = 21,
                Insekt = 1, Kraft = 0, Gefahrengruppe = "A", Dynamik = 5, Beruf = "Tischler", VorvertragGekuendigtDurch = (VorKuendigung)2 },
            "PUV" => new PUVDto { RueckGew = 0, BasisInv = 80000, Progression = 350, Todesfall = 20000, Uebergang = 1000, KosmOp = 2000, SofortLst = 500, Bergung = 4000, Kur = 1000, KHTG = 25,
                KTG = 10, KTGKarenz = 28, Genesung = 12, Rente = 1000, Berechnungsvorgabe = 2, ErheblicheGebrechen = 0, RoomingLeistung = 40, Haushaltshilfegeld = 20.75m, BeguenstigtID = 21,
                LastUpdate = new DateTime(2025, 2, 3), Insekt = 1, Kraft = 1, Gefahrengruppe = "B", VerspersonID = 22, Dynamik = 3, Beruf = "Lehrerin", VorvertragGekuendigtDurch = (VorKuendigung)1 },
            "KVP" => new KVPDto { VPID = 22, Ambulant = true, Stationaer = false, Dental = true, Kur = null, KT = true, KHT = false, Zusatz = true },
            _ when sparte.StartsWith('K') => (VertragsDto)Activator.CreateInstance(typeof(KVDto).Assembly.GetType($"Alnolin.Agenta.Vertrag.{sparte}Dto")!)!,
            _ => new VertragsDto(),
        };
        // Health contracts other than KVP get person 22 here, while KVP keeps the value from its
        // initializer.
        if (v is KVDto kv && v is not KVPDto) kv.VPID = 22;
        (v.VertraegeKID, v.VNID, v.ProduktID, v.GesellschaftsId, v.AV1ID, v.Policenummer, v.Tarif) = (20, 21, Produkt(sparte), 3, 1, "UK-" + sparte, "Basis");
        (v.Beginndatum, v.EndeDatum, v.Antragsdatum, v.Zahlweise, v.Beitrag, v.Einheiten) = (new DateTime(2025, 1, 1), new DateTime(2035, 1, 1), new DateTime(2024, 12, 1), Zahlweisen.Monatlich, 19.9m, 1);
        return v;
    }

    /// <summary>Changes the line's own fields and a few common ones.</summary>
    static void Aendern(VertragsDto v)
    {
        // The KVPDto case comes before the general KVDto case, so a KVP contract gets its own
        // changes. Several fields are set to null to check that a save clears them.
        switch (v)
        {
            case GUVDto g: (g.BasisInv, g.Progression, g.Haushaltshilfegeld, g.BeguenstigtID, g.VerspersonID, g.Gefahrengruppe, g.Beruf, g.KTG) = (60000, 500, 15, null, 22, "B", "Maurer", null); break;
            case PUVDto p: (p.BasisInv, p.Berechnungsvorgabe, p.Haushaltshilfegeld, p.BeguenstigtID, p.VerspersonID, p.LastUpdate, p.Beruf, p.Dynamik) = (90000, 1, 30, 22, 21, new DateTime(2025, 6, 1), "Arzt", null); break;
            case KVPDto k: (k.VPID, k.Ambulant, k.Stationaer, k.Kur, k.Zusatz) = (21, false, true, true, null); break;
            case KVDto k: k.VPID = 21; break;
        }
        (v.Beitrag, v.Policenummer, v.Tarif) = (25.5m, "UK-2", "Neu");
    }

    /// <summary>The values of the line's own fields (the keys the database gives excepted) and of the common fields the test sets.</summary>
    static object?[] Felder(VertragsDto v) => v.GetType().GetProperties()
        .Where(p => p.DeclaringType != typeof(VertragsDto) && p.DeclaringType != typeof(AgentaDto) && p.Name is not ("GUVID" or "PUVID" or "KVID"))
        .OrderBy(p => p.Name).Select(p => p.GetValue(v)).Concat([v.VNID, v.ProduktID, v.Policenummer, v.Beitrag, v.Tarif, v.Beginndatum]).ToArray();

    [Theory, MemberData(nameof(Linien))]
    public async Task A_contract_of_the_line_is_created_loaded_and_saved_with_its_own_fields(string sparte)
    {
        var neu = Neu(sparte);
        var v = await svc.Update(neu);
        Assert.Equal(neu.GetType(), v.GetType());
        // The company and policyholder names are resolved from the IDs Neu set: company 3 and
        // policyholder 21.
        Assert.Equal((sparte, "Allsicher AG", "Max Muster"), (v.Sparte, v.Gesellschaft, v.VN));
        // Felder leaves out the keys the database assigns, so equal arrays mean every own field
        // made the round trip.
        Assert.Equal(Felder(neu), Felder(v));

        Aendern(v);
        // Taken before the save so it records the changed values, including the nulls Aendern set.
        var erwartet = Felder(v);
        var g = await svc.Update(v);
        Assert.Equal(erwartet, Felder(g));
        // A fresh load must match as well, which shows the values come from the database and not
        // only from the returned object.
        Assert.Equal(erwartet, Felder((await svc.Get(v.Id)).Single()));
    }

    [Fact]
    public async Task Person_references_of_minus_one_read_back_as_none_and_lines_load_together_each_with_its_own_type()
    {
        var guv = (GUVDto)Neu("GUV");
        (guv.BeguenstigtID, guv.VerspersonID) = (-1, -1);
        var puv = (PUVDto)Neu("PUV");
        (puv.BeguenstigtID, puv.Dynamik) = (-1, null);
        var kva = (KVADto)Neu("KVA");
        kva.VPID = -1;
        // Saves four contracts of different lines and keeps their new IDs in insertion order.
        decimal[] ids = [(await svc.Update(guv)).Id, (await svc.Update(puv)).Id, (await svc.Update(kva)).Id, (await svc.Update(Neu("DL"))).Id];

        // One Get loads all four contracts, and the dictionary keys them by Id so the test does
        // not rely on the order of the result.
        var l = (await svc.Get(ids)).ToDictionary(v => v.Id);
        var g = Assert.IsType<GUVDto>(l[ids[0]]);
        var p = Assert.IsType<PUVDto>(l[ids[1]]);
        // A value of -1 reads back as null for every person reference, and Dynamik set to null
        // reads back as 0. VerspersonID, left at 22 from Neu, stays 22.
        Assert.Equal((null, null, null, 0, (decimal?)22), (g.BeguenstigtID, g.VerspersonID, p.BeguenstigtID, p.Dynamik, p.VerspersonID));
        Assert.Null(Assert.IsType<KVADto>(l[ids[2]]).VPID);
        Assert.Equal(("DL", "UK-DL"), (Assert.IsType<VertragsDto>(l[ids[3]]).Sparte, l[ids[3]].Policenummer));
    }

    [Fact]
    public async Task A_plain_contract_of_a_line_with_details_is_refused_on_creation_and_saving()
    {
        var v = Neu("DL");
        v.ProduktID = Produkt("GUV");
        // The DL contract carries the GUV product, so a plain DTO meets a line that has details,
        // and creation is refused.
        Assert.Equal("Erstellen der GUV nicht implementiert!", (await Assert.ThrowsAsync<ApplicationException>(() => svc.Update(v))).Message);
        // No contract row remains after the refusal.
        Assert.Equal(0, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Vertraege", null)!);

        var dl = await svc.Update(Neu("DL"));
        (dl.ProduktID, dl.Beitrag) = (Produkt("KVP"), 99);
        // Moving a stored plain contract to the KVP product is refused on save.
        Assert.Equal("Speichern der KVP nicht implementiert!", (await Assert.ThrowsAsync<ApplicationException>(() => svc.Update(dl))).Message);
        // The stored row keeps its line and its premium of 19.9, so the premium of 99 sent in the
        // same save was not written.
        Assert.Equal(("DL", 19.9m), ((await svc.GetSingle(dl.Id)).Sparte, (await svc.GetSingle(dl.Id)).Beitrag));
    }
}
