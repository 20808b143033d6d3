/*
 * Reads commission settlement records for the Mandanten in which the current user holds the
 * bookkeeping role. It also answers execution requests with a fixed German notice that no run took
 * place. GetAbrechnungen gets the role's Mandanten IDs from the user service, puts them into one
 * SQL IN list and maps each result row to an AbrechnungsDto. FakeAbrechnungsService implements the
 * same interface with canned data and a success message.
 */
using BJ.DB;
using BJ.Collections;
using Alnolin.Agenta.Abrechnung;
using Alnolin.Agenta.Shared;
using Alnolin.Shared;
using Microsoft.Extensions.Options;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Alnolin.Agenta.DB
{
  public class AbrechnungsService : ApiService, IAbrechnungsService
  {
    public AbrechnungsService(IDbConnection Connection, IOptions<RepOptions> options, IUserService usvc) : base(Connection, options, usvc) { }

    public async Task<string> Ausfuehren(AbrechnungsDto[] Auftraege)
    {
      decimal[] MandantenIDs = usvc.GetRollenMandanten(Rolle.Typen.BuchfuehrungsKraft);
      usvc.Current.Rollen.Where(r => r.T == Rolle.Typen.BuchfuehrungsKraft);
      Auftraege.Where(a => MandantenIDs.Contains(a.MandantenId));

      // Returns the notice without touching the database, whatever Auftraege contains.
      return await Task.FromResult("Bitte die interaktive Abrechnungsseite verwenden. Über diese ältere Schnittstelle wurde kein Lauf ausgeführt.");
    }

    public async Task<AbrechnungsDto[]> GetAbrechnungen()
    {
      // Returns an empty array instead of throwing when no user is signed in or the user has no
      // bookkeeping Mandanten. The second guard also keeps the IN list below from being empty.
      if (usvc.Current == null) return Array.Empty<AbrechnungsDto>();
      var MIDs = usvc.GetRollenMandanten(Rolle.Typen.BuchfuehrungsKraft);
      if (MIDs.Length == 0) return Array.Empty<AbrechnungsDto>();

      string sql = "SELECT a.Nummer, a.Datum, m.Id as MID, m.Name " +
      "FROM Provisionsabrechnung a " +
      "INNER JOIN Mandanten m ON m.ID=a.Mandanten " +
      "WHERE m.ID IN (" + MIDs.Concatenate(",") + ")";

      var q = await Connection.FillAsync(sql);
      var erg = new AbrechnungsDto[q.Rows.Count];
      for (int i = 0; i < q.Rows.Count; i++)
      {
        var row = q.Rows[i];
        erg[i] = new AbrechnungsDto() { Datum = row.ft("Datum"), MandantenId = row.fd("MID"), Name = row.fs("Name"), Nummer = row.Get<int>("Nummer") };
      }
      return erg;
    }
  }

  public class FakeAbrechnungsService : IAbrechnungsService
  {
    public async Task<string> Ausfuehren(AbrechnungsDto[] Auftraege)
      => await Task.FromResult("Alle aufträge ausgeführt!");

    public async Task<AbrechnungsDto[]> GetAbrechnungen()
      => await Task.FromResult(new[] { AbrechnungsDto.Fake, AbrechnungsDto.Fake });
  }
}
