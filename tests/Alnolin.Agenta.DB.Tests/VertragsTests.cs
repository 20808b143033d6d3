/*
 * Tests create, load and save of motor, pension and health contracts through svc against the
 * database that VertragsTest sets up. The constructor adds four products, one of them with the
 * unknown line XYZ. Neu fills the common fields of any contract DTO and returns it with its own
 * type, and Kfz, Rv and Gkv each build one valid contract on top of it. Contracts are inserted in
 * order, so the first gets Id 1 and the next Id 2, and several assertions rely on these IDs.
 * Besides the returned DTOs, the tests read the Vertraege and Vertragsstatus tables directly to
 * check what was written.
 */
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Shared;
using BJ.DB;
using Xunit;
using Status = Alnolin.Agenta.Vertrag.VertragsstatusDto.Vertragsstatus;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>Contracts: created (Update with Id 0), loaded and saved for motor (KFZ), pension (RV with BUZ and company pension) and health (GKV).</summary>
public class VertragsTests : VertragsTest
{
    public VertragsTests()
    {
        // Product 14 carries the line XYZ, which the refusal test depends on.
        Connection.ExecuteNonQuery("INSERT INTO Produkte (ID, Sparte, Langbezeichnung, Gesellschaften) VALUES (11, 'KFZ', 'Auto Komfort', 3), (12, 'RV', 'Rente Plus', 3), (13, 'GKV', 'Gesetzlich', 3), (14, 'XYZ', 'Unbekannt', 3)");
    }

    /// <summary>
    /// Generic so that Kfz, Rv and Gkv keep their DTO type. The policy number AB-12/3 with its
    /// separators is what the first test expects to be stored cleared as AB123.
    /// </summary>
    static T Neu<T>(T v, decimal produkt) where T : VertragsDto
    {
        (v.VertraegeKID, v.VNID, v.ProduktID, v.GesellschaftsId, v.AV1ID) = (20, 21, produkt, 3, 1);
        (v.Beginndatum, v.EndeDatum, v.Antragsdatum) = (new DateTime(2025, 1, 1), new DateTime(2035, 1, 1), new DateTime(2024, 12, 1));
        (v.Zahlweise, v.Beitrag, v.Einheiten, v.Vertragsstatus, v.Policenummer) = (Zahlweisen.Monatlich, 49.9m, 1, Status.Antrag, "AB-12/3");
        return v;
    }

    static KFZDto Kfz() => Neu(new KFZDto { Kennz = "HH-AB 123", HSN = "0603", TSN = "ABC", HPDeckung = "100 Mio", KaskoSF = "SF 5", VKSB = 300, TKSB = 150, Kaskoart = "VK", SFSondereinstufung = true }, 11);

    /// <summary>
    /// VP 21 and BeguenstigtTod 22 differ. The validation test makes them equal to get a refusal.
    /// </summary>
    static RVDto Rv() => Neu(new RVDto
    {
        VP = 21, BeguenstigtTod = 22, VPRisiken = new Risiken { Fragen = true, Raucher = true }, Foerderungsart = FrvRvDto.Foerderungsarten.BAV, BeginnZahlung = 100, GarRente = 800, RenteBegin = new DateTime(2050, 1, 1),
        BUZAktiv = true, BUZ = new BUZ { Rente = 1000, Beitragsanteil = 12.5m, Beruf = "Tischler", Leistungszeit = new DateTime(2050, 1, 1) },
        BAV = new FrvRvDto.FoerderungBAV { Durchfuehrungsweg = FrvRvDto.FoerderungBAV.Durchfuehrungswege.Direktzusage, Finanzierungdurch = "AG", Anspruch_AR = 500, GespaltenesBezugsrecht = true },
    }, 12);

    static GKVDto Gkv() => Neu(new GKVDto { VPID = 22, Familienversichert = true, KVBeitrag = 410.5m, PVSatz = 3.4m, LFZ = 6, Wahltarif = false }, 13);

    [Fact]
    public async Task A_new_contract_is_inserted_with_its_first_status_and_details()
    {
        var k = Assert.IsType<KFZDto>(await svc.Update(Kfz()));
        var r = Assert.IsType<RVDto>(await svc.Update(Rv()));
        var gkv = Gkv();
        // A relation of kind Vorvertrag to contract 1, the motor contract saved just above.
        gkv.VerwandtMit.Add(new VerwandtDto { VertragsID = 1, VerwGrad = VerwandtDto.eVerwGrad.Vorvertrag, Seit = new DateTime(2023, 5, 1) });
        var g = Assert.IsType<GKVDto>(await svc.Update(gkv));

        // Contract 1 is the first one inserted, and its Antragsnummer is its Id as text. The names
        // come from policyholder 21 and adviser 1.
        Assert.Equal((1m, "1", "KFZ", 7m, Status.Antrag, "Max Muster", "Bea Berater"), (k.Id, k.Antragsnummer, k.Sparte, k.MandantID, k.Vertragsstatus, k.VN, k.Kundenbetreuer));
        Assert.Equal(("HH-AB 123", "SF 5", 300m, true), (k.Kennz, k.KaskoSF, k.VKSB, k.SFSondereinstufung));
        // The stored cleared policy number is AB-12/3 with the hyphen and the slash removed.
        Assert.Equal("AB123", Connection.ExecuteEx("SELECT PolicenummerCleared FROM Vertraege WHERE ID=1", null));
        Assert.Equal((2m, FrvRvDto.Foerderungsarten.BAV, 1000m, "Tischler", 800m), (r.Id, r.Foerderungsart, r.BUZ!.Rente, r.BUZ.Beruf, r.GarRente));
        Assert.True(r.VPRisiken!.Raucher);
        Assert.Equal((FrvRvDto.FoerderungBAV.Durchfuehrungswege.Direktzusage, 500m, true), (r.BAV!.Durchfuehrungsweg, r.BAV.Anspruch_AR, r.BAV.GespaltenesBezugsrecht));
        Assert.Equal((3m, 22m, 410.5m, 6), (g.Id, g.VPID, g.KVBeitrag, g.LFZ));
        // The Vorvertrag relation is also written to the Vorvertrag column of the health
        // contract's row.
        Assert.Equal((1m, new DateTime(2023, 5, 1), 1m), (g.VerwandtMit.Single().VertragsID, g.VerwandtMit.Single().Seit, Connection.ExecuteEx("SELECT Vorvertrag FROM Vertraege WHERE ID=3", null)));
        // Each of the three new contracts gets exactly one first status row, Antrag.
        Assert.Equal(3, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Vertragsstatus WHERE Status='Antrag'", null)!);
    }

    [Fact]
    public async Task An_end_before_the_start_is_stored_swapped_on_create_and_on_save()
    {
        // Declared as VertragsDto because the result of Update is assigned back to it.
        VertragsDto k = Kfz();
        (k.Beginndatum, k.EndeDatum) = (new DateTime(2035, 1, 1), new DateTime(2025, 1, 1));
        k = await svc.Update(k);
        Assert.Equal((new DateTime(2025, 1, 1), new DateTime(2035, 1, 1)), (k.Beginndatum, k.EndeDatum));
        (k.Beginndatum, k.EndeDatum) = (new DateTime(2040, 1, 1), new DateTime(2030, 1, 1));
        // The same swap happens when an existing contract is saved.
        k = await svc.Update(k);
        Assert.Equal((new DateTime(2030, 1, 1), new DateTime(2040, 1, 1)), (k.Beginndatum, k.EndeDatum));
    }

    [Fact]
    public async Task Contracts_of_several_lines_are_loaded_with_their_details_and_relations()
    {
        var k = await svc.Update(Kfz());
        var r = await svc.Update(Rv());
        var g = await svc.Update(Gkv());
        // Relation 1 to 2 is written straight to the table with VerwGrad 0, so loading must also
        // read relations that were not made through Update.
        Connection.ExecuteNonQuery("INSERT INTO VertraegeVerwandschaft (Vertraege, Verwandt, VerwGrad) VALUES (1, 2, 0)");

        // Id 99 does not exist and is left out, so exactly three contracts come back.
        var l = await svc.Get(g.Id, k.Id, r.Id, 99);
        Assert.Equal([1m, 2m, 3m], l.Select(v => v.Id).Order());
        var kfz = Assert.IsType<KFZDto>(l.Single(v => v.Id == 1));
        Assert.Equal(("Auto Komfort", "Allsicher AG", "ALS", Zahlweisen.Monatlich, 49.9m), (kfz.Produkt, kfz.Gesellschaft, kfz.GesKurz, kfz.Zahlweise, kfz.Beitrag));
        // The related contract is shown by its Antragsnummer a-2 together with its insured person.
        Assert.Equal((2m, "a-2 (VP: Max Muster)"), (kfz.VerwandtMit.Single().VertragsID, kfz.VerwandtMit.Single().Antragsnummer));
        // The same relation is seen from the other side, as VerwandtVon of contract 2.
        Assert.Equal(1m, Assert.IsType<RVDto>(l.Single(v => v.Id == 2)).VerwandtVon.Single().VertragsID);
        Assert.IsType<GKVDto>(l.Single(v => v.Id == 3));
        // GetSingle returns null for an unknown Id.
        Assert.Null(await svc.GetSingle(99));
    }

    [Fact]
    public async Task A_saved_contract_reads_back_with_its_status_history_and_relations()
    {
        var k = (KFZDto)await svc.Update(Kfz());
        var r = (RVDto)await svc.Update(Rv());
        var g = (GKVDto)await svc.Update(Gkv());

        (k.Kennz, k.Beitrag, k.Vertragsstatus, k.AV2ID) = ("HH-XY 9", 55m, Status.Vertrag, 1);
        k.VerwandtMit.Add(new VerwandtDto { VertragsID = r.Id, VerwGrad = VerwandtDto.eVerwGrad.Vorvertrag, Seit = new DateTime(2024, 1, 1) });
        var k2 = (KFZDto)await svc.Update(k);
        Assert.Equal(("HH-XY 9", 55m, Status.Vertrag, "Bea Berater"), (k2.Kennz, k2.Beitrag, k2.Vertragsstatus, k2.AV2));
        Assert.Equal((r.Id, new DateTime(2024, 1, 1)), (k2.VerwandtMit.Single().VertragsID, k2.VerwandtMit.Single().Seit));
        // The new Vorvertrag relation also sets the Vorvertrag column of the motor contract.
        Assert.Equal(r.Id, Connection.ExecuteEx("SELECT Vorvertrag FROM Vertraege WHERE ID=@ID", null, "@ID", k.Id));
        k2.Beitrag = 60;
        await svc.Update(k2);
        // Reads the status history of the motor contract in insertion order.
        var h = Connection.Fill("SELECT Status, Beitrag, Gueltigbis, Username FROM Vertragsstatus WHERE Vertraege=@ID ORDER BY ID", null, "@ID", k.Id);
        // Creation adds Antrag, the status change adds Vertrag, and the premium change from 55 to
        // 60 adds another Vertrag.
        Assert.Equal(["Antrag", "Vertrag", "Vertrag"], h.AsList<string>("Status"));
        // Each row holds the premium that applied before its change: 0 on creation, 49.9 before
        // 55, and 55 before 60.
        Assert.Equal([0, 49.9m, 55], h.AsList<decimal>("Beitrag"));
        // Gueltigbis rises from the first row to the second.
        Assert.True(h.Rows[0].Get<DateTime>("Gueltigbis") < h.Rows[1].Get<DateTime>("Gueltigbis"));

        r = (RVDto)await svc.GetSingle(r.Id);
        (r.GarRente, r.BAV!.Anspruch_AR, r.BUZAktiv, r.BUZ) = (900, 650, false, null);
        var r2 = (RVDto)await svc.Update(r);
        // Switching BUZ off and clearing it reads back as null, while the BAV change in the same
        // save is stored.
        Assert.Equal((900m, false, (BUZ?)null, 650m), (r2.GarRente, r2.BUZAktiv, r2.BUZ, r2.BAV!.Anspruch_AR));
        // The relation from the motor contract is still present after the pension save.
        Assert.Equal(k.Id, r2.VerwandtVon.Single().VertragsID);

        (g.KVBeitrag, g.Familienversichert, g.Wahltarif) = (420, false, true);
        var g2 = (GKVDto)await svc.Update(g);
        Assert.Equal((420m, false, true), (g2.KVBeitrag, g2.Familienversichert, g2.Wahltarif));
        // Changing only health fields adds no status row, so the contract keeps the single row
        // from its creation.
        Assert.Equal(1, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Vertragsstatus WHERE Vertraege=@ID", null, "@ID", g.Id)!);
    }

    [Fact]
    public async Task A_pension_contracts_risks_stay_linked_to_it_on_create_and_on_save()
    {
        var rv = Rv();
        rv.VPRisiken!.Fragen = false;
        // With Fragen set to false the risks are still stored, as Raucher reading back true shows.
        Assert.True(((RVDto)await svc.Update(rv)).VPRisiken?.Raucher);

        rv = Rv();
        rv.VPRisiken = null;
        // Created without risks, so the next save has to add a new risk record.
        rv = (RVDto)await svc.Update(rv);
        rv.VPRisiken = new Risiken { Motorradfahrer = true };
        // Risks added on a later save must read back as well.
        Assert.True(((RVDto)await svc.Update(rv)).VPRisiken?.Motorradfahrer);
    }

    [Fact]
    public async Task An_unknown_line_of_business_is_refused_on_creation_and_left_out_on_loading()
    {
        // CreateFromSparte refuses XYZ with a validation error on the Sparte key.
        var e = await Assert.ThrowsAsync<ValidationException>(() => svc.CreateFromSparte("XYZ", 21, 14));
        Assert.Equal("Sparte", e.Key);
        // Update refuses a plain contract on product 14 with an ApplicationException.
        await Assert.ThrowsAsync<ApplicationException>(() => svc.Update(Neu(new VertragsDto(), 14)));
        Assert.Equal(0, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Vertraege", null)!);

        await svc.Update(Kfz());
        // Changing the stored product's line to XYZ afterwards makes Get return nothing for
        // contract 1.
        Connection.ExecuteNonQuery("UPDATE Produkte SET Sparte='XYZ' WHERE ID=11");
        Assert.Empty(await svc.Get(1));
    }

    [Fact]
    public async Task An_invalid_pension_contract_is_refused_and_nothing_of_it_is_written()
    {
        var rv = Rv();
        // The same person as insured person and as death beneficiary is refused.
        rv.BeguenstigtTod = rv.VP;
        Assert.Equal("BeguenstigtTod", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(rv))).Key);
        // The sum is zero only if neither a contract row nor a status row was written.
        Assert.Equal(0, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Vertraege", null)! + (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Vertragsstatus", null)!);

        var r = (RVDto)await svc.Update(Rv());
        (r.Beitrag, r.BAV!.Anspruch_AR) = (80, 100_000_000);
        // An entitlement of 100 million fails validation on Anspruch_AR.
        Assert.Equal("Anspruch_AR", (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(r))).Key);
        // The premium of 80 sent in the same save was not stored.
        Assert.Equal(49.9m, (await svc.GetSingle(r.Id)).Beitrag);
    }

    [Fact]
    public async Task Without_a_signed_in_employee_no_contract_is_loaded()
    {
        var k = await svc.Update(Kfz());
        // With no current user, neither GetSingle nor Get returns the contract.
        User.Current = null!;
        Assert.Null(await svc.GetSingle(k.Id));
        Assert.Empty(await svc.Get(k.Id));
    }
}
