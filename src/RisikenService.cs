/*
 * Loads and stores rows of the Risiken table, which hold personal risk data such as smoking,
 * height, weight and education. Reads go through Get, which builds one SELECT for a list of IDs;
 * GetSingle and GetSingleSync build on it. Update validates weight, then either inserts a new row
 * and optionally links it to a contract, or updates the existing row. PersonRisikenUerberschreiben
 * copies one risk row onto a person's own risk row, creating and linking that row first if the
 * person has none. Write methods run on the connection of a passed transaction when one is given,
 * else on the injected connection.
 */
using System.Data;
using System.Data.Common;
using BJ.DB;
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB;

/// <summary>
/// Service-Implementierung für IRisikenService
/// </summary>
public class RisikenService : IRisikenService
{
    /// <summary>
    /// Held as DbConnection because the async helper calls used here work on that type.
    /// </summary>
    private readonly DbConnection Connection;

    public RisikenService(IDbConnection Connection)
    {
        // Any IDbConnection that does not derive from DbConnection fails here with
        // InvalidCastException.
        this.Connection = (DbConnection)Connection;
    }

    public Risiken? GetSingleSync(decimal Id)
    {
        // Blocks the calling thread until the async read finishes.
        return GetSingle(Id).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    public async Task<Risiken?> GetSingle(decimal id)
    {
        var res = await Get(id);
        // Returns the first row or null when the ID matches nothing.
        return res.Count > 0 ? res[0] : null;
    }

    public async Task<List<Risiken>> Get(params decimal[] Ids)
    {
        List<Risiken> erg = new List<Risiken>();
        // An empty ID list returns at once, so the SQL below never gets an empty IN ().
        if (Ids.Length == 0) return erg;

        // The IDs are joined into the IN list with commas, for example 4,7,9. Datum is aliased to
        // Erfassungsdatum to match the property name.
        string strSql = "SELECT " +
            "Id, " +
            "AbgeschAusbildung, " +
            "Aufsichtfuehrend, " +
            "Ausbildung, " +
            "BeruflicheGefahren, " +
            "Datum AS Erfassungsdatum, " +
            "ErlernterBeruf, " +
            "Fragen, " +
            "Gewicht, " +
            "GGF, " +
            "Groesse, " +
            "Hobby, " +
            "Kirche, " +
            "Konfession, " +
            "LeitendTaetig, " +
            "Motorradfahrer, " +
            "Raucher, " +
            "Schulabschluss, " +
            "SonstigeGefahren " +
            "FROM Risiken WHERE Id IN (" + string.Join(",", Ids) + ")";
        var dt = await Connection.FillAsync(strSql);
        if (dt.Rows.Count < 1) return erg;
        foreach (DataRow r in dt.Rows)
        {
            // The second argument to r.Get supplies the value for an absent column value: Keinen,
            // -1, Keine and Keiner for the enum columns.
            erg.Add(new Risiken
            {
                Id = r.Get<decimal>("Id"),
                AbgeschAusbildung = (Risiken.AbgeschlosseneAusbildung)r.Get<int>("AbgeschAusbildung", (int)Risiken.AbgeschlosseneAusbildung.Keinen),
                Aufsichtfuehrend = r.Get<bool?>("Aufsichtfuehrend"),
                Ausbildung = (Risiken.Ausbildungsart)r.Get<int>("Ausbildung", -1),
                BeruflicheGefahren = r.Get<int>("BeruflicheGefahren"),
                Erfassungsdatum = r.Get<DateTime>("Erfassungsdatum"),
                ErlernterBeruf = r.Get("ErlernterBeruf"),
                Fragen = r.Get<bool>("Fragen"),
                Gewicht = r.Get<decimal?>("Gewicht"),
                GGF = r.Get<bool?>("GGF"),
                Groesse = r.Get<decimal?>("Groesse"),
                Hobby = r.Get<int?>("Hobby"),
                Kirche = r.Get<bool?>("Kirche"),
                Konfession = r.Get("Konfession"),
                LeitendTaetig = r.Get<bool?>("LeitendTaetig"),
                Motorradfahrer = r.Get<bool>("Motorradfahrer"),
                Raucher = r.Get<bool>("Raucher"),
                Abschluss = (Risiken.Schulabschluss)r.Get<int>("Schulabschluss", (int)Risiken.Schulabschluss.Keine),
                SonstGefahren = (Risiken.SonstigeGefahren)r.Get<int>("SonstigeGefahren", (int)Risiken.SonstigeGefahren.Keiner)
            });
        }
        return erg;
    }

    public async Task Update(IDbTransaction? trans, Risiken r, decimal VID = 0)
    {
        // Only whole kilograms pass; 72.5 truncates to 72, which differs, so it throws, while 72.0
        // passes. A null weight is not checked.
        if (r.Gewicht.HasValue && decimal.Truncate(r.Gewicht.Value) != r.Gewicht.Value)
        {
            throw new ValidationException("Gewicht", "Gewicht muss in ganzen Kilogramm angegeben werden.");
        }
        // An Id of 0 marks an unsaved object; Create assigns the real Id.
        if (r.Id == 0)
        {
            await Create(trans, r, VID);
        }
        else
        {
            await Save(trans, r);
        }
    }

    private async Task Create(IDbTransaction? trans, Risiken r, decimal VID)
    {
        // Using the transaction's connection keeps the insert and the contract link in the
        // caller's transaction.
        IDbConnection conn = trans?.Connection ?? Connection;
        // The timestamp is set on the passed object itself, so the caller sees the stored Datum
        // afterward.
        r.Erfassungsdatum = DateTime.Now;
        // OUTPUT INSERTED.ID makes the INSERT return the generated key as a scalar. A null Hobby
        // is stored as 1, and Schulabschluss Keine is stored as NULL.
        using var cmd = conn.CreateCommand(
			"INSERT INTO Risiken " +
                "(AbgeschAusbildung," +
                "Aufsichtfuehrend," +
                "Ausbildung," +
                "BeruflicheGefahren," +
                "Datum," +
                "ErlernterBeruf," +
                "Fragen," +
                "Gewicht," +
                "GGF," +
                "Groesse," +
                "Hobby," +
                "Kirche," +
                "Konfession," +
                "LeitendTaetig," +
                "Motorradfahrer," +
                "Raucher," +
                "Schulabschluss," +
                "SonstigeGefahren) " +
                "OUTPUT INSERTED.ID " +
				"VALUES " +
                "(@AbgeschAusbildung," +
                "@Aufsichtfuehrend," +
                "@Ausbildung," +
                "@BeruflicheGefahren," +
                "@Datum," +
                "@ErlernterBeruf," +
                "@Fragen," +
                "@Gewicht," +
                "@GGF," +
                "@Groesse," +
                "@Hobby," +
                "@Kirche," +
                "@Konfession," +
                "@LeitendTaetig," +
                "@Motorradfahrer," +
                "@Raucher," +
                "@Schulabschluss," +
                "@SonstigeGefahren)",
            trans,
            "@AbgeschAusbildung", (int)r.AbgeschAusbildung,
            "@Aufsichtfuehrend", r.Aufsichtfuehrend,
            "@Ausbildung", (int)r.Ausbildung,
            "@BeruflicheGefahren", r.BeruflicheGefahren,
            "@Datum", r.Erfassungsdatum,
            "@ErlernterBeruf", r.ErlernterBeruf,
            "@Fragen", r.Fragen,
            "@Gewicht", r.Gewicht,
            "@GGF", r.GGF,
            "@Groesse", DbGroesse(r),
            "@Hobby", r.Hobby ?? 1,
            "@Kirche", r.Kirche,
            "@Konfession", r.Konfession,
            "@LeitendTaetig", r.LeitendTaetig,
            "@Motorradfahrer", r.Motorradfahrer,
            "@Raucher", r.Raucher,
            "@Schulabschluss", r.Abschluss == Risiken.Schulabschluss.Keine ? null : r.Abschluss,
            "@SonstigeGefahren", (int)r.SonstGefahren);
        // ADO.NET providers expect DBNull.Value rather than a null Value for SQL NULL, so null
        // arguments such as an unset Gewicht are converted here.
        foreach (IDataParameter p in cmd.Parameters)
        {
            if (p.Value == null) p.Value = DBNull.Value;
        }
        // The returned key is written back to r.Id, so a second Update on the same object takes
        // the Save path.
        r.Id = Convert.ToDecimal(cmd.ExecuteScalar());
        // With a contract ID, the new row becomes that contract's risk record in the same
        // transaction; the default 0 skips the link.
        if (VID != 0)
        {
            await ((DbConnection)conn).ExecuteNonQueryAsync("UPDATE Vertraege SET Risiken=@RID WHERE ID=@VID", (DbTransaction?)trans, "@RID", r.Id, "@VID", VID);
        }
    }

    private async Task Save(IDbTransaction? t, Risiken r)
    {
        IDbConnection conn = t?.Connection ?? Connection;
        // A null object is ignored silently, and no exception is raised.
        if (r != null)
        {
			string strSql =	"UPDATE Risiken SET " +
					"AbgeschAusbildung=@AbgeschAusbildung, " +
					"Aufsichtfuehrend=@Aufsichtfuehrend, " +
					"Ausbildung=@Ausbildung, " +
					"BeruflicheGefahren=@BeruflicheGefahren, " +
					"Datum=@Erfassungsdatum, " +
					"ErlernterBeruf=@ErlernterBeruf, " +
					"Fragen=@Fragen, " +
					"Gewicht=@Gewicht, " +
					"GGF=@GGF, " +
					"Groesse=@Groesse, " +
					"Hobby=@Hobby, " +
					"Kirche=@Kirche, " +
					"Konfession=@Konfession, " +
					"LeitendTaetig=@LeitendTaetig, " +
					"Motorradfahrer=@Motorradfahrer, " +
					"Raucher=@Raucher, " +
					"Schulabschluss=@Abschluss, " +
					"SonstigeGefahren=@SonstGefahren, " +
					"Updatedatum=GETDATE() " +
					"WHERE Id=@ID";
			// Uses the same conversions as Create for Groesse, Hobby and Abschluss, so insert and
			// update store the same values. Updatedatum is set by the server.
			await ((DbConnection)conn).ExecuteNonQueryExAsync(strSql, (DbTransaction?)t,
                    "@ID", r.Id,
                    "@AbgeschAusbildung", r.AbgeschAusbildung,
                    "@Aufsichtfuehrend", r.Aufsichtfuehrend,
                    "@Ausbildung", r.Ausbildung,
                    "@BeruflicheGefahren", r.BeruflicheGefahren,
                    "@Erfassungsdatum", r.Erfassungsdatum,
                    "@ErlernterBeruf", r.ErlernterBeruf,
                    "@Gewicht", r.Gewicht,
                    "@Fragen", r.Fragen,
                    "@GGF", r.GGF,
                    "@Groesse", DbGroesse(r),
                    "@Hobby", r.Hobby ?? 1,
                    "@Kirche", r.Kirche,
					"@Konfession", r.Konfession,
                    "@LeitendTaetig", r.LeitendTaetig,
                    "@Motorradfahrer", r.Motorradfahrer,
                    "@Raucher", r.Raucher,
					"@Abschluss", r.Abschluss == Risiken.Schulabschluss.Keine ? null : r.Abschluss,
                    "@SonstGefahren", r.SonstGefahren);
		}
    }

    /// <summary>
    /// Heights of 10 or more are read as centimetres and turned into metres: 180 becomes 1.80,
    /// while 1.75 stays 1.75. A null height stays null.
    /// </summary>
    private static decimal? DbGroesse(Risiken r) => r.Groesse >= 10 ? r.Groesse / 100 : r.Groesse;

    public void PersonRisikenUerberschreiben(IDbTransaction? t, decimal quellRisikoID, decimal personID)
    {
        IDbConnection conn = t?.Connection ?? Connection;
        // Runs as one batch. If the person has no risk row, it inserts an empty one, takes its key
        // via SCOPE_IDENTITY and links it to the person. It then copies every listed column from
        // the source row @QRID onto that row, leaving its ID unchanged. If @QRID does not exist,
        // the join matches nothing and the target row stays as it was.
        string strSql = @"
        DECLARE @PersRisiko DECIMAL(18,0);
        SET @PersRisiko = (SELECT Risiken FROM Person WHERE ID = @PID);

        IF @PersRisiko IS NULL
        BEGIN
          INSERT INTO Risiken(Updatedatum) VALUES (CURRENT_TIMESTAMP);
          SELECT @PersRisiko = SCOPE_IDENTITY();
          UPDATE Person SET Risiken = @PersRisiko WHERE ID = @PID;
        END;

        UPDATE r
        SET
          r.Raucher = r2.Raucher,
          r.Motorradfahrer = r2.Motorradfahrer,
          r.Groesse = r2.Groesse,
          r.Gewicht = r2.Gewicht,
          r.GGF = r2.GGF,
          r.Hobby = r2.Hobby,
          r.Fragen = r2.Fragen,
          r.Kirche = r2.Kirche,
          r.Konfession = r2.Konfession,
          r.AbgeschAusbildung = r2.AbgeschAusbildung,
          r.Ausbildung = r2.Ausbildung,
          r.BeruflicheGefahren = r2.BeruflicheGefahren,
          r.SonstigeGefahren = r2.SonstigeGefahren,
          r.Aufsichtfuehrend = r2.Aufsichtfuehrend,
          r.Schulabschluss = r2.Schulabschluss,
          r.LeitendTaetig = r2.LeitendTaetig,
          r.Datum = r2.Datum,
          r.ErlernterBeruf = r2.ErlernterBeruf,
          r.Updatedatum = GETDATE()
        FROM Risiken r
        JOIN Risiken r2 ON r2.ID = @QRID
        WHERE r.ID = @PersRisiko;";

        // Runs synchronously, unlike the other write methods.
        conn.ExecuteNonQueryEx(strSql, t!, "@PID", personID, "@QRID", quellRisikoID);
    }
}
