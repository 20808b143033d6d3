/*
 * Tests the static Util helpers for keys and counters, and GetItem's mapping of a DataRow onto an
 * object. The constructor adds an Akten table with a decimal ID and a text Nummer. Akte inserts
 * rows into it, and Counter reads the matching Tabellen row, so each test can check both the keys
 * Util returns and the counter state it leaves.
 */
using System.Data;
using BJ.DB;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>Util's keys, the Tabellen counters and GetItem's copy of a row, each test on a fresh database of the SQL Server stand-in.</summary>
public sealed class UtilTests : ServiceTest
{
    readonly IDbConnection c;

    public UtilTests()
    {
        c = Connection;
        c.ExecuteNonQuery("CREATE TABLE Akten (ID decimal(18,0) NOT NULL PRIMARY KEY, Nummer nvarchar(20) NULL)");
    }

    void Akte(decimal id, string nummer) => c.ExecuteNonQuery("INSERT INTO Akten (ID, Nummer) VALUES (@ID, @Nummer)", "@ID", id, "@Nummer", nummer);

    /// <summary>
    /// SingleOrDefault gives null when a table has no counter row and throws if a name has two, so
    /// every check also demands at most one row per table.
    /// </summary>
    DataRow? Counter(string table) =>
        c.Fill("SELECT ID, MaxID, MaxNummer FROM Tabellen WHERE Name = @Name", "@Name", table).Rows.Cast<DataRow>().SingleOrDefault();

    [Fact]
    public void New_keys_of_an_empty_table_are_1()
    {
        // With no Akten rows and no counter row, both keys start at 1.
        Assert.Equal(1m, Util.NewId(c, null, "Akten"));
        Assert.Equal("1", Util.NewNummer(c, null, "Akten"));
        Assert.Equal((1m, "1"), Util.NewKeys(c, null, "Akten"));
    }

    [Fact]
    public void New_keys_follow_the_largest_id_and_number_compared_as_numbers()
    {
        Akte(3, "10");
        Akte(7, "9");
        // IDs 3 and 7 give a next ID of 8.
        Assert.Equal(8m, Util.NewId(c, null, "Akten"));
        // The numbers are compared as numbers: as text "9" would sort above "10", but 10 is the
        // largest, so the next number is "11".
        Assert.Equal("11", Util.NewNummer(c, null, "Akten"));
        Assert.Equal((8m, "11"), Util.NewKeys(c, null, "Akten"));
    }

    [Fact]
    public void UpdateTabellen_inserts_the_counter_row_once_and_updates_it_after()
    {
        // The first call for a table inserts its counter row; Kunden gets row ID 1 and Akten,
        // below, row ID 2.
        Util.UpdateTabellen(c, null, "Kunden", 5, "12");
        Util.UpdateTabellen(c, null, "Akten", 1);
        using (var t = c.BeginTransaction())
        {
            // Inside a transaction the existing Kunden row is updated to 6 and 13, and no row is
            // added, so the count stays at 2.
            Util.UpdateTabellen(c, t, "Kunden", 6, "13");
            t.Commit();
        }

        var kunden = Counter("Kunden")!;
        Assert.Equal((1m, 6m, 13m), ((decimal)kunden["ID"], (decimal)kunden["MaxID"], (decimal)kunden["MaxNummer"]));
        Assert.Equal(2m, (decimal)Counter("Akten")!["ID"]);
        Assert.Equal(2, (int)c.ExecuteEx("SELECT COUNT(*) FROM Tabellen", null)!);
    }

    [Fact]
    public void UpdateTabellen_refuses_a_MaxNummer_that_is_not_numeric()
    {
        var e = Assert.Throws<Exception>(() => Util.UpdateTabellen(c, null, "Kunden", 5, "A-12"));
        Assert.Equal("MaxNummer muss numerisch sein!", e.Message);
        // The refusal comes before any write: no Kunden counter row exists afterwards.
        Assert.Null(Counter("Kunden"));
    }

    public enum Farbe { Rot = 1 }
    public class Zeile { public Farbe Farbe { get; set; } }

    [Fact]
    public void GetItem_reads_an_enum_by_name_and_leaves_text_it_cannot_read_at_the_default()
    {
        var t = new DataTable();
        t.Columns.Add("Farbe");
        t.Rows.Add("Rot");
        t.Rows.Add("Lila");
        Assert.Equal(Farbe.Rot, t.Rows[0].GetItem<Zeile>().Farbe);
        // "Lila" is no member of Farbe, so by default the property stays at the enum's zero value.
        Assert.Equal((Farbe)0, t.Rows[1].GetItem<Zeile>().Farbe);
        // Passing false makes the same unreadable text throw instead.
        Assert.Throws<Exception>(() => t.Rows[1].GetItem<Zeile>(false));
    }
}
