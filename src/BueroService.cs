/*
 * Reads, creates and updates office records, and provides a factory that opens SQL Server
 * connections. Reads go to Fib4Data_Bueros by ID. Writes go to Bueros inside a transaction on the
 * shared connection. Create and Save both finish by re-reading the record through GetSingle, so
 * callers get what the database holds. Update picks between them by whether Id is zero.
 * FakeBueroService returns fixed data for the same interface.
 */
using BJ.DB;
using BJ.Collections;
using Alnolin.Agenta.Shared;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Alnolin.Agenta.DB
{
  public class BueroService : DataService<BueroDto>, IBueroService
  {
#pragma warning disable CA1307 // Specify StringComparison for clarity
    /// <summary>
    /// Joins the words of the default name in CreateDefault.
    /// </summary>
    private static readonly string PlaceholderSpace = 'ÿ'.ToString();
#pragma warning restore CA1307 // Specify StringComparison for clarity

    public BueroService(System.Data.IDbConnection Connection, IOptions<RepOptions> options, Alnolin.Shared.IUserService usvc) : base(Connection, options, usvc)
    {
    }

    /// <summary>
    /// Maps one row to a BueroDto; Adresse.LoadFromDataRow reads the address columns from the same
    /// row.
    /// </summary>
    private static BueroDto LoadFromDataRow(System.Data.DataRow r)
      => new BueroDto()
      {
        Adresse = Adresse.LoadFromDataRow(r),
        Id = r.Get<decimal>("ID"),
        Name = r["Name"].ToString(), 
        Nummer = r["Nummer"].ToString(), Zusatz = r["Zusatz"].ToString()
      };

    public async Task<BueroDto> GetSingle(decimal Id)
    {
      var q = await Get(Id);
      // Returns null instead of throwing when the ID matches no row.
      if (q.Count == 0) return null;

      return q[0];
    }

    public override async Task<List<BueroDto>> Get(params decimal[] Ids)
    {
      List<BueroDto> erg = new List<BueroDto>();

      // An empty ID list skips the query, which would otherwise have an empty IN list, and returns
      // an empty list.
      if (Ids.Length > 0) 
      {
        string cmdString = "SELECT * FROM Fib4Data_Bueros WHERE ID IN (" + Ids.Concatenate(",") + ")";
        var q = await Connection.FillAsync(cmdString);

        if (q.Rows.Count > 0)
          foreach (DataRow r in q.Rows)
            erg.Add(LoadFromDataRow(r));
      }

      return erg;
    }

    public async Task<BueroDto> Update(BueroDto dto)
    {
      // A zero Id marks a record that has never been stored. Any other Id is saved as an update,
      // even if no row has that Id, and GetSingle then returns null.
      if (dto.Id == decimal.Zero)
        return await Create(dto);

      return await Save(dto);
    }

    public async Task<BueroDto> CreateDefault()
    {
      var dto = new BueroDto()
      {
        Name = "Neues" + PlaceholderSpace + "Buero",
        Adresse = new Adresse() { Hausnummer = "", Ort = "", Postleitzahl = "", Strasse = "" }
      };
      return await Create(dto);
    }

    private async Task<BueroDto> Create(BueroDto dto)
    {
      // The transaction keeps key allocation, the insert and Util.UpdateTabellen together. Any
      // failure rolls back all three and rethrows the exception unchanged.
      var trans = Connection.BeginTransaction();
      try
      {
        (dto.Id, dto.Nummer) = Util.NewKeys(Connection, trans, "Bueros", "Nummer", "ID");
        string sql = @"
          INSERT INTO Bueros (Hausnummer, ID, Landeskennzeichen, Mandanten, Nummer, Name, Ort, Postleitzahl, Strasse, Zusatz, Updatedatum, Username) 
          VALUES (@HNr, @ID, @Lkz, @M, @Nummer, @Name, @Ort, @PLZ, @Strasse, @Z, GETDATE(), @U)";
        // The Mandanten column is always written as 1. Username comes from the current user, so
        // usvc.Current must not be null here.
        Connection.ExecuteNonQueryEx(sql, trans,
        "@HNr", dto.Adresse.Hausnummer,
        "@ID", dto.Id,
        "@Lkz", dto.Adresse.Landeskennzeichen,
        "@M", 1,
        "@Nummer", dto.Nummer,
        "@Name", dto.Name,
        "@Ort", dto.Adresse.Ort,
        "@PLZ", dto.Adresse.Postleitzahl,
        "@Strasse", dto.Adresse.Strasse,
        "@Z", dto.Zusatz,
        "@U", base.usvc.Current.Username
        );
        Util.UpdateTabellen(Connection, trans, "Bueros", dto.Id, dto.Nummer);
        trans.Commit();
      }
      catch
      {
        trans.Rollback();
        throw;
      }
      // Reads back through Get, so the result comes from Fib4Data_Bueros rather than from dto.
      return await GetSingle(dto.Id);
    }

    private async Task<BueroDto> Save(BueroDto dto)
    {
      var trans = Connection.BeginTransaction();
      try
      {
        string sql = @"
          UPDATE Bueros 
          SET 
            Hausnummer=@HNr, Landeskennzeichen=@Lkz, Name=@Name, 
            Nummer=@Nummer, Ort=@Ort, Postleitzahl=@PLZ, Strasse=@Strasse, 
            Zusatz=@Z, Updatedatum=GETDATE(), Username=@U
          WHERE 
            ID=@BID";
        // Unlike Create, Nummer is taken from dto and Mandanten is left unchanged.
        Connection.ExecuteNonQueryEx(sql, trans, "@HNr", dto.Adresse.Hausnummer,
        "@Lkz", dto.Adresse.Landeskennzeichen,
        "@Name", dto.Name,
        "@Nummer", dto.Nummer,
        "@Ort", dto.Adresse.Ort,
        "@PLZ", dto.Adresse.Postleitzahl,
        "@Strasse", dto.Adresse.Strasse,
        "@Z", dto.Zusatz,
        "@U", base.usvc.Current.Username,
        "@BID", dto.Id);
        trans.Commit();       
      }
      catch (Exception x)
      {
        trans.Rollback();
        // Failures are wrapped with a German message and carry the original as the inner
        // exception, whereas Create rethrows as is.
        throw new Exception("Das Büro konnte nicht gespeichert werden!", x);
      }
      return await GetSingle(dto.Id);
    }
  }

  public class FakeBueroService : IBueroService
  {
    public async Task<BueroDto> GetSingle(decimal Id) => await Task.FromResult(BueroDto.Fake);
    public async Task<List<BueroDto>> Get(params decimal[] Id) => await Task.FromResult(new List<BueroDto> { BueroDto.Fake });
    public async Task<BueroDto> Update(BueroDto dto) => await Task.FromResult(dto);
    public async Task<BueroDto> CreateDefault() => await Task.FromResult(BueroDto.Fake);
  }

  public class Fib4ConnectionFactory : IFib4ConnectionFactory
  {
    private readonly string connectionString;

    public Fib4ConnectionFactory(string connectionString)
    {
      this.connectionString = connectionString;
    }

    /// <summary>
    /// Each call opens a new connection, and disposing it is left to the caller.
    /// </summary>
    public async Task<IDbConnection> Open()
    {
      var cn = new Microsoft.Data.SqlClient.SqlConnection(connectionString);
      await cn.OpenAsync();
      return cn;
    }
  }
}
