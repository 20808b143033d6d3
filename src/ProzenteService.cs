/*
 * Reads and writes percentage rows of the Prozente table for one Mandant through the connection
 * held by ApiService. Get runs one joined SELECT and maps each row to a ProzenteDto. Update
 * decides between INSERT and UPDATE by whether the DTO's Id is 0, and runs either one inside its
 * own transaction. Both paths share one parameter builder, which turns zero IDs, blank strings and
 * dates at or before 1753-01-01 into SQL NULL. The user name comes from the injected user service.
 */
using System.Data;
using Microsoft.Extensions.Options;
using Alnolin.Shared;
using BJ.Collections;
using BJ.DB;

namespace Alnolin.Agenta.DB;

/// <summary>
/// Service-Implementierung für IProzenteService
/// </summary>
public class ProzenteService : ApiService, IProzenteService
{
    public ProzenteService(IDbConnection Connection, IOptions<RepOptions> options, IUserService usvc)
        : base(Connection, options, usvc) { }

    public async Task<IEnumerable<ProzenteDto>> Get(decimal MandantenID)
    {
        List<ProzenteDto> erg = new List<ProzenteDto>();
        // The LEFT JOIN keeps percentage rows that have no matching Mitarbeiter, so MNr can be
        // NULL for them.
        string strSql = "SELECT p.ID, Mitarbeiter, Produkt, Stufe, Sparte, Spartengruppe, ProvArt, Prozent, BPProzent, Stornoreserve, GueltigAb, GueltigBis, Pauschal, Formel, m.Nummer As MNr FROM Prozente p LEFT JOIN Mitarbeiter m ON p.Mitarbeiter = m.ID WHERE p.Mandanten=@MID";
        var dt = await Connection.FillAsync(strSql, "@MID", MandantenID);
        foreach (DataRow r in dt.Rows)
        {
            // Local helpers capture the current row r, which keeps the long initializer below
            // short.
            decimal getD(string f) => r.Get<decimal>(f)!;
            DateTime getDT(string f) => r.Get<DateTime>(f)!;
            // A DBNull value's ToString gives an empty string, so missing text columns such as MNr
            // arrive as "" rather than null.
            string getS(string f) => r[f].ToString()!;
            erg.Add(new ProzenteDto
            {
                Id = getD("ID"),
                GueltigAb = getDT("GueltigAb"),
                GueltigBis = getDT("GueltigBis"),
                Mitarbeiter = getD("Mitarbeiter"),
                Nummer = getS("MNr"),
                Pauschal = r.Get<bool>("Pauschal"),
                PauschFormel = getS("Formel"),
                Produkt = getD("Produkt"),
                Provisionsart = getS("ProvArt"),
                Prozente = getD("Prozent"),
                Sparte = getS("Sparte"),
                Spartengruppe = getS("Spartengruppe"),
                SPProzente = getD("BPProzent"),
                Stornofaktor = getD("Stornoreserve"),
                Stufe = getD("Stufe")
            });
        }
        return erg;
    }

    public async Task<ProzenteDto> Update(decimal MandantenID, ProzenteDto dto)
    {
        // One transaction covers ID generation, the insert and the follow-up table update, so a
        // failure leaves none of them behind.
        var trans = Connection.BeginTransaction();
        try
        {
            if (dto.Id == 0)
            {
                // The new ID is drawn inside the same transaction and written back into dto, so
                // the returned object carries the stored key.
                dto.Id = Util.NewId(Connection, trans, "Prozente", "ID");
                string strSql = "INSERT INTO Prozente (ID, Mitarbeiter, Produkt, Stufe, Sparte, Spartengruppe, ProvArt, Prozent, BPProzent, Stornoreserve, GueltigAb, GueltigBis, Pauschal, Formel, Mandanten, Updatedatum, Username) VALUES (@ID, @MA, @Produkt, @Stufe, @Sparte, @Spartengruppe, @ProvArt, @Prozent, @BPProzent, @Stornoreserve, @GueltigAb, @GueltigBis, @Pauschal, @Formel, @Mandanten, GETDATE(), @Username)";
                await Execute(strSql, trans, MandantenID, dto);
                Util.UpdateTabellen(Connection, trans, "Prozente", dto.Id, "0");
            }
            else
            {
                // The UPDATE matches by ID alone and leaves the Mandanten column untouched, even
                // though Execute still supplies @Mandanten.
                string strSql = "UPDATE Prozente SET Mitarbeiter=@MA, Produkt=@Produkt, Stufe=@Stufe, Sparte=@Sparte, Spartengruppe=@Spartengruppe, ProvArt=@ProvArt, Prozent=@Prozent, BPProzent=@BPProzent, Stornoreserve=@Stornoreserve, GueltigAb=@GueltigAb, GueltigBis=@GueltigBis, Pauschal=@Pauschal, Formel=@Formel, Updatedatum=GETDATE(), Username=@Username WHERE ID=@ID";
                await Execute(strSql, trans, MandantenID, dto);
            }
            trans.Commit();
        }
        catch (Exception ex)
        {
            // Rollback runs before the rethrow; the original exception is kept as InnerException
            // under a German message for display.
            trans.Rollback();
            throw new Exception("Die Prozente konnten nicht gespeichert werden!", ex);
        }
        return dto;
    }

    private async Task Execute(string strSql, IDbTransaction trans, decimal MandantenID, ProzenteDto dto)
    {
        // One parameter set serves both statements. A parameter the SQL does not reference, such
        // as @Mandanten in the UPDATE, is simply supplied as well.
        await Connection.ExecuteNonQueryExAsync(strSql, (System.Data.Common.DbTransaction)trans,
            "@ID", dto.Id,
            "@MA", DbId(dto.Mitarbeiter),
            "@Produkt", DbId(dto.Produkt),
            "@Stufe", DbId(dto.Stufe),
            "@Sparte", DbString(dto.Sparte),
            "@Spartengruppe", DbString(dto.Spartengruppe),
            "@ProvArt", DbString(dto.Provisionsart),
            "@Prozent", dto.Prozente,
            "@BPProzent", dto.SPProzente,
            "@Stornoreserve", dto.Stornofaktor,
            "@GueltigAb", DbDate(dto.GueltigAb),
            "@GueltigBis", DbDate(dto.GueltigBis),
            "@Pauschal", dto.Pauschal ? 1 : 0,
            "@Formel", DbString(dto.PauschFormel),
            "@Mandanten", MandantenID,
            "@Username", usvc.Current.Username ?? "unbekannt");
    }

    /// <summary>
    /// A zero ID means no reference, so it is stored as NULL rather than as the key 0.
    /// </summary>
    private static object DbId(decimal id) => id == 0m ? DBNull.Value : id;

    /// <summary>
    /// Null, empty and whitespace-only text all become NULL. For example, "  " is stored as NULL,
    /// not as blanks.
    /// </summary>
    private static object DbString(string s) => string.IsNullOrWhiteSpace(s) ? DBNull.Value : s;

    /// <summary>
    /// 1753-01-01 is the lower bound of SQL Server's datetime type. An unset DateTime such as
    /// default(DateTime), year 1, would fall below it, so such dates are written as NULL.
    /// </summary>
    private static object DbDate(DateTime d) => d <= new DateTime(1753, 1, 1) ? DBNull.Value : d;

    public Task Delete(decimal Id)
    {
        // Runs synchronously without a transaction and returns an already completed task. Deleting
        // a missing ID affects no rows and raises no error.
        Connection.ExecuteNonQuery("DELETE FROM Prozente WHERE ID=@ID", "@ID", Id);
        return Task.CompletedTask;
    }
}
