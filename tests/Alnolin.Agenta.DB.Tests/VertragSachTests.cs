/*
 * Tests the property and liability lines without a hand-written case per line. Fuellen uses
 * reflection to give every own field of a line's DTO a value that depends on the field position
 * and on a seed. Vergleichen uses the same field selection to compare what was sent with what was
 * read back. Neu adds the common contract fields and the product of the line. Separate tests cover
 * the refused rules, the defaults used for unset fields, link lists and hazards.
 */
using System.Collections;
using System.Reflection;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Shared;
using BJ.DB;
using Xunit;
using Status = Alnolin.Agenta.Vertrag.VertragsstatusDto.Vertragsstatus;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>Contracts of the property and liability lines: created (Update with Id 0), loaded and saved with their own fields and link lists.</summary>
public class VertragSachTests : VertragsTest
{
    /// <summary>
    /// The index in this array fixes the product ID as 30 plus the index, used by both Neu and the
    /// constructor; the line "PRS" is built with RSDto.
    /// </summary>
    static readonly (string Sparte, Func<VertragsDto> Neu)[] Linien =
    [
        ("BH", () => new BHDto()), ("HR", () => new HRDto()), ("GV", () => new GVDto()), ("GL", () => new GLDto()), ("VH", () => new VHDto()),
        ("VGV", () => new VGVDto()), ("TV", () => new TVDto()), ("TRA", () => new TRADto()), ("MA", () => new MADto()), ("PH", () => new PHDto()),
        ("PRS", () => new RSDto()), ("MO", () => new MODto()), ("UR", () => new URDto()), ("IPR", () => new IPRDto()),
    ];

    /// <summary>
    /// One theory case per line.
    /// </summary>
    public static TheoryData<string> Sparten => new(Linien.Select(l => l.Sparte));

    public VertragSachTests()
    {
        // Inserts one product row per line for company 3 with ID 30 plus the index, for example
        // (30, 'BH', 'Tarif BH', 3).
        Connection.ExecuteNonQuery("INSERT INTO Produkte (ID, Sparte, Langbezeichnung, Gesellschaften) VALUES " + string.Join(", ", Linien.Select((l, i) => $"({30 + i}, '{l.Sparte}', 'Tarif {l.Sparte}', 3)")));
    }

    static VertragsDto Neu(string sparte, int seed = 1)
    {
        // Exact, case-sensitive match on the line name; the index also gives the product ID.
        int i = Array.FindIndex(Linien, l => l.Sparte == sparte);
        // The own fields are filled first, so the common fields below keep their fixed values.
        var v = Fuellen(Linien[i].Neu(), seed);
        (v.VertraegeKID, v.VNID, v.ProduktID, v.GesellschaftsId, v.AV1ID, v.Vertragsstatus) = (20, 21, 30 + i, 3, 1, Status.Antrag);
        (v.Beginndatum, v.EndeDatum, v.Antragsdatum, v.Zahlweise, v.Beitrag, v.Einheiten) = (new DateTime(2025, 1, 1), new DateTime(2035, 1, 1), new DateTime(2024, 12, 1), Zahlweisen.Monatlich, 20m, 1);
        // A different seed gives different field values for the same line.
        return v;
    }

    /// <summary>The line's own fields (its detail key and hazards left out).</summary>
    static IEnumerable<PropertyInfo> Felder(VertragsDto v) =>
        v.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(p => p.CanWrite && p.PropertyType != typeof(List<Gefahren>)
                && !(p.Name.EndsWith("ID", StringComparison.OrdinalIgnoreCase) && (p.PropertyType == typeof(int) || p.PropertyType == typeof(long))));

    /// <summary>Gives every own field a value of its type that differs by field and by seed and passes the line's validation.</summary>
    static T Fuellen<T>(T v, int seed) where T : VertragsDto
    {
        // Counts fields in the order Felder yields them, so the same field gets the same number on
        // every call for a type.
        int i = 0;
        foreach (var p in Felder(v))
        {
            // For example seed 1 gives the first field 101 and seed 2 gives it 201, so a save with
            // seed 2 changes every field.
            int n = seed * 100 + ++i;
            // Nullable fields get a value of their underlying type.
            Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            // With n = 101: a string gets "101", a bool gets false, a date gets 2020-01-01 plus
            // 101 days, an int list gets {seed, seed+1}, an enum gets 101 % 3 + 1 = 3, and any
            // other type gets 101 converted by Convert.ChangeType.
            p.SetValue(v, t == typeof(string) ? n.ToString() : t == typeof(bool) ? (n % 2 == 0) : t == typeof(DateTime) ? new DateTime(2020, 1, 1).AddDays(n)
                : t == typeof(List<int>) ? new List<int> { seed, seed + 1 } : t.IsEnum ? Enum.ToObject(t, n % 3 + 1) : Convert.ChangeType(n, t));
        }
        // The generic values for these three IPR fields are replaced: seed 1 sets (1, 0, 1) and
        // seed 2 sets (0, 1, 1), to pass the line's validation; Beitragsschutz 2 breaks it, as the
        // IPR rule shows.
        if (v is IPRDto ipr)
            (ipr.Beitragsschutz, ipr.BeitragsbefreiungAb, ipr.Sofortleistung) = (seed % 2, 1 - seed % 2, 1);
        // Returns the same instance, so callers can fill a loaded DTO in place.
        return v;
    }

    static void Vergleichen(VertragsDto erwartet, VertragsDto gelesen)
    {
        // The DTO read back must have exactly the sent type, not only a base type.
        Assert.IsType(erwartet.GetType(), gelesen);
        foreach (var p in Felder(erwartet))
        {
            // Reads each own field of the expected type from both objects.
            object? e = p.GetValue(erwartet), g = p.GetValue(gelesen);
            // Int lists are compared as sorted comma-joined strings, so the order read back does
            // not matter.
            if (e is IEnumerable<int> l) (e, g) = (string.Join(",", l.Order()), string.Join(",", ((IEnumerable<int>)g!).Order()));
            // The boxed values are compared with Equals, so a value of another numeric type fails
            // too; the message names the field and both values.
            Assert.True(Equals(e, g), $"{erwartet.GetType().Name}.{p.Name}: {e} gesendet, {g} gelesen");
        }
    }

    [Theory, MemberData(nameof(Sparten))]
    public async Task A_contract_of_each_line_is_created_loaded_and_saved_with_its_own_fields(string sparte)
    {
        // Filled with seed 1 and Id 0, so the following Update creates the contract.
        var v = Neu(sparte);
        var angelegt = await svc.Update(v);
        Vergleichen(v, angelegt);
        Assert.Equal(sparte, angelegt.Sparte);

        // Refills the returned contract with seed 2 in place; its Id stays set, so the next Update
        // saves instead of creating.
        Fuellen(angelegt, 2);
        var gespeichert = await svc.Update(angelegt);
        Vergleichen(angelegt, gespeichert);
    }

    /// <summary>One broken rule a line, as its validation words it (the key of the ValidationException).</summary>
    static readonly Dictionary<string, (Action<VertragsDto> Brechen, string Key)> Regeln = new()
    {
        ["BH"] = (v => ((BHDto)v).Personenschaeden = 1.005m, "Personenschäden"),
        ["HR"] = (v => ((HRDto)v).Versicherungssumme = 1500.5m, "Versicherungssumme"),
        ["GL"] = (v => ((GLDto)v).Terrarien = "drei", "Terrarien"),
        ["VH"] = (v => ((VHDto)v).DnOMaximierung = 40000, "Maximierung D&O"),
        ["VGV"] = (v => ((VGVDto)v).Selbstbeteiligung = 12.3456m, "Selbstbeteiligung"),
        ["TV"] = (v => ((TVDto)v).BuerotechnikVS = -1, "VS Bürotechnik"),
        ["TRA"] = (v => ((TRADto)v).AusAnschrift = new string('x', 351), "Aus_Anschrift"),
        ["MA"] = (v => ((MADto)v).Selbstbehalt = 0.001m, "Selbstbeteiligung"),
        ["PRS"] = (v => ((RSDto)v).Objekt1Betrag = 100_000_000m, "Objekt 1"),
        ["MO"] = (v => ((MODto)v).SFSondereinstufung = null, "SFSondereinstufung"),
        ["IPR"] = (v => ((IPRDto)v).Beitragsschutz = 2, "Vertragsmerkmale"),
    };

    /// <summary>
    /// One case per line that has a rule in Regeln.
    /// </summary>
    public static TheoryData<string> Validierende => new(Regeln.Keys);

    [Theory, MemberData(nameof(Validierende))]
    public async Task An_invalid_contract_is_refused_on_creation_and_on_saving_and_nothing_of_it_is_written(string sparte)
    {
        var (brechen, key) = Regeln[sparte];
        // A valid contract first; the rule's change then makes it invalid.
        var v = Neu(sparte);
        brechen(v);
        Assert.Equal(key, (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(v))).Key);
        // After the refused creation, Vertraege has no rows.
        Assert.Equal(0, (int)Connection.ExecuteEx("SELECT COUNT(*) FROM Vertraege", null)!);

        var angelegt = await svc.Update(Neu(sparte));
        // Loads a saved contract and gives it new seed-2 values, so the refused save would have
        // changed every field.
        var g = Fuellen((await svc.GetSingle(angelegt.Id))!, 2);
        brechen(g);
        Assert.Equal(key, (await Assert.ThrowsAsync<ValidationException>(() => svc.Update(g))).Key);
        // The reloaded contract still equals the saved one, so the refused save wrote none of the
        // valid seed-2 changes.
        Vergleichen(angelegt, (await svc.GetSingle(angelegt.Id))!);
    }

    [Fact]
    public async Task Unset_fields_are_stored_with_the_defaults_of_the_write_paths()
    {
        // HR is created first below, so it gets Id 1, which the GetSingle(1) call relies on.
        var hr = (HRDto)Neu("HR");
        (hr.ZuersZone, hr.Diebstahl) = (null, null);
        var tra = (TRADto)Neu("TRA");
        tra.VersUmfang = null;
        var ph = (PHDto)Neu("PH");
        ph.ArtVermEinh = null;
        var gl = (GLDto)Neu("GL");
        gl.Terrarien = "007";

        // Tuple elements run left to right, so HR is stored before GetSingle(1) reads it;
        // ZuersZone null reads back as -1 and Diebstahl null as 0.
        Assert.Equal((-1, (byte)0), (((HRDto)await svc.Update(hr)).ZuersZone, ((HRDto)await svc.GetSingle(1))!.Diebstahl));
        // TRA is the second contract; VersUmfang null reads back as 0.
        Assert.Equal(0, ((TRADto)await svc.Update(tra)).VersUmfang);
        // PH is the third contract, Id 3; ArtVermEinh null reads back as 0.
        Assert.Equal(0, ((PHDto)await svc.Update(ph)).ArtVermEinh);
        var gl2 = (GLDto)await svc.Update(gl);
        // "007" comes back as "7".
        Assert.Equal("7", gl2.Terrarien);
        gl2.Terrarien = " ";
        // A blank value comes back as an empty string.
        Assert.Equal("", ((GLDto)await svc.Update(gl2)).Terrarien);
        // Clears the column in the database directly, which a DTO cannot do.
        Connection.ExecuteNonQuery("UPDATE VersHP SET HP_Sparte = NULL");
        // The PH contract with Id 3 reads HPSparte 1 when the column is NULL.
        Assert.Equal(1, ((PHDto)(await svc.GetSingle(3))!).HPSparte);
    }

    [Fact]
    public async Task Link_lists_are_rebuilt_on_saving_and_hazards_are_loaded_per_contract()
    {
        // All three contracts are created with seed-1 link lists {1, 2}.
        var vh = (VHDto)await svc.Update(Neu("VH"));
        var tv = (TVDto)await svc.Update(Neu("TV"));
        var gv = (GVDto)await svc.Update(Neu("GV"));
        (vh.Betriebsarten, tv.Risikoorte) = ([], null!);
        // An empty list removes all stored business types.
        Assert.Empty(((VHDto)await svc.Update(vh)).Betriebsarten);
        // A null list leaves the stored locations {1, 2} unchanged.
        Assert.Equal([1, 2], ((TVDto)await svc.Update(tv)).Risikoorte.Order());

        // Inserts a hazard row directly under the GV detail key; the GV DTO does not write hazards
        // here.
        Connection.ExecuteNonQuery("INSERT INTO versGI_Gefahren (versGI, Gefahren, SB, VS, Betriebsunterbrechung) VALUES (@GI, 4, 500, 100000, 20000)", null, "@GI", gv.GVID);
        // Loading the contract must return exactly this one hazard, with its deductible, sum
        // insured and business-interruption amounts.
        var h = ((GVDto)(await svc.GetSingle(gv.Id))!).Gefahren.Single();
        Assert.Equal((4, 500m, 100000m, 20000m), (h.GefahrenID, h.SB, h.VS, h.Betriebsunterbrechung));
    }
}
