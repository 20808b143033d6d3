/*
 * Writes the child rows of one parent record inside a transaction the caller supplies. A request
 * holds the table name, a comma-separated field list, the parent key and a function that turns
 * each row into values in the same order as the fields. The service turns a request into a saver.
 * The saver first updates rows that already have an id, then inserts rows whose id is zero. For
 * each new row it writes the generated key back into that row.
 */
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Alnolin.Agenta.DB;

/// <summary>
/// Stores the connection and transaction used by every saver it creates, and rejects null for
/// either of them.
/// </summary>
internal class DetailUpdateService(IDbConnection connection, IDbTransaction transaction)
{
    public IDbConnection Connection { get; set; } = connection ?? throw new ArgumentNullException(nameof(connection));
    public IDbTransaction Transaction { get; set; } = transaction ?? throw new ArgumentNullException(nameof(transaction));

    public async Task Update<T>(DetailUpdateRequest<T> def) where T : DetailDto
    {
        // The field list is split on bare commas with no trimming, so the names must be written
        // without spaces.
        var updater = new DetailSaver<T>(Connection, Transaction, def.TableName, def.Details.ToArray(), def.FKName, def.FK, def.Fields.Split(","), def.Evaluator, def.IdentityId, def.HasAudit, def.Username);
        await updater.Update();
    }
}

/// <summary>
/// Holds the settings that do not depend on the row type, so requests for different row types can
/// be kept in one collection.
/// </summary>
internal abstract class DetailUpdateRequestBase
{
    public string FKName { get; set; } = "Mitarbeiter";
    public string   TableName { get; set; }
    public string   Fields    { get; set; }
    public decimal  FK        { get; set; }
    public bool     IdentityId { get; set; }
    public bool     HasAudit   { get; set; }
    public string   Username   { get; set; }

    /// <summary>
    /// Each subclass passes itself to the generic Update, which recovers the row type from the base
    /// reference.
    /// </summary>
    public abstract Task CallUpdater(DetailUpdateService service);
}

internal class DetailUpdateRequest<T> : DetailUpdateRequestBase where T : DetailDto
{
    public List<T>      Details   { get; set; }
    /// <summary>
    /// Must return one value per field name, in the same order, with the id value first.
    /// </summary>
    public Func<T, object[]>          Evaluator { get; set; }

    public override async Task CallUpdater(DetailUpdateService service)
    {
        await service.Update(this);
    }
}

/// <summary>
/// The first field name is treated as the id column in both the UPDATE and the INSERT.
/// </summary>
internal class DetailSaver<T>(IDbConnection Connection, IDbTransaction Transaction, string DetailTable, T[] Details, string FKName, decimal FK, string[] FieldNames, Func<T, object[]> Evaluator, bool identityId, bool hasAudit, string username) where T : DetailDto
{
    public IDbConnection Connection { get; set; } = Connection;
    public IDbTransaction Transaction { get; set; } = Transaction;
    public string DetailTable { get; set; } = DetailTable;
    public T[] Details { get; set; } = Details;
    public string FKName { get; set; } = FKName;
    public decimal FK { get; set; } = FK;
    public bool IdentityId { get; set; } = identityId;
    public bool HasAudit { get; set; } = hasAudit;
    public string Username { get; set; } = username;
    public string[] FieldNames { get; set; } = FieldNames;
    public Func<T, object[]> Evaluator { get; set; } = Evaluator;

    public async Task Update()
    {
        // Updates must run first: inserting gives new rows a nonzero ID, and they would then be
        // updated again in the same call.
        await UpdateExisting();
        await InsertNew();
    }

    /// <summary>
    /// Builds a flat list of alternating names and values. For example, fields [ID, Name] with
    /// values [0, "A"] and PK 42 give ["ID", 42, "Name", "A"].
    /// </summary>
    private object[] MakeParams(T det, decimal? PK = null, bool includeId = true, bool includeUsername = false)
    {
        var prs = Evaluator(det);
        var liste = new List<object>();
        for (var i = includeId ? 0 : 1; i < FieldNames.Length; i++)
        {
            liste.Add(FieldNames[i]);
            liste.Add(prs[i]);
        }

        // Replaces the first value. This is the id only when includeId is true, which is how
        // InsertNew calls it whenever it passes a PK.
        if (PK != null) liste[1] = PK.Value;

        if (includeUsername)
        {
            liste.Add("Username");
            liste.Add(Username);
        }

        return liste.ToArray();
    }

    /// <summary>
    /// Sends name and value pairs as parameters prefixed with "@". When identity is true, it
    /// returns the key that the SQL selects.
    /// </summary>
    private async Task<decimal?> ExecuteDetail(string sql, object[] parameters, bool identity = false)
    {
        // Workaround fuer verriegelte Sicherheitseinstellungen
        if(DetailTable != "RegMitarbeiter" && DetailTable != "Kleinunternehmer" && !identity)
        {               
            // Pairs at even positions are names and get the "@" prefix; values at odd positions
            // are passed through unchanged.
            await DbConnectionExtension.ExecuteNonQueryExAsync((DbConnection)Connection, sql, (DbTransaction)Transaction, parameters.Select((v, i) => i % 2 != 0 ? v : "@" + v).ToArray());
            return null;
        }

        // alte Version (nicht mehr aufrufen, wenn Sicherheitseinstellungen verriegelt)
        var command = Connection.CreateCommand();

        try
        {
            command.CommandText = sql;
            command.Transaction = Transaction;
            command.CommandTimeout = 60;

            for (var i = 0; i < parameters.Length; i += 2)
            {
                var name = (string)parameters[i];
                var p = command.CreateParameter();
                p.ParameterName = "@" + name;
                // A null value becomes DBNull. For identity inserts and for the Kleinunternehmer
                // table, DateTime.MinValue is also sent as NULL.
                p.Value = (identity || DetailTable == "Kleinunternehmer") && parameters[i + 1] is DateTime time && time == DateTime.MinValue ? DBNull.Value : parameters[i + 1] ?? DBNull.Value;
                // These named columns are sent as date parameters rather than date-time
                // parameters.
                if ((DetailTable == "RegMitarbeiter" && (name == "Von" || name == "Bis")) || (DetailTable == "Kleinunternehmer" && name == "Seit")) p.DbType = DbType.Date;

                command.Parameters.Add(p);
            }

            if (identity)
            {
                object v = await ((DbCommand)command).ExecuteScalarAsync();

                // The appended SELECT casts SCOPE_IDENTITY to decimal, so the scalar result can be
                // unboxed straight to decimal.
                return (Decimal)v;
            }
            else
            {
                await ((DbCommand)command).ExecuteNonQueryAsync();
                return null;
            }
        }
        finally
        {
            command.Dispose();
        }
    }

    private async Task InsertNew()
    {
        // neue Zeilen einfuegen
        var neu = Details.Where(d => d.ID == 0).ToArray();
        if (neu.Any())
        {
            // With a database-generated key, the id column is left out of both the column list and
            // the values.
            var fn = IdentityId ? FieldNames.Skip(1).ToArray() : FieldNames;

            // Insert into the detail table
            var sql = $"INSERT INTO {DetailTable}({fn.Concatenate(",")}{(HasAudit ? ",Updatedatum,Username" : "")}) VALUES ({fn.Concatenate(", ", "@")}{(HasAudit ? ",GETDATE(),@Username" : "")})";
            for (var i = 0; i < neu.Length; i++)
            {
                // Without a database-generated key, an id is fetched for each row inside the same
                // transaction before that row is inserted.
                var id = !IdentityId ? Util.NewId(Connection, Transaction, DetailTable, "ID") : (decimal?)null;
                var newId = await ExecuteDetail(sql + (IdentityId ? "; SELECT CAST(SCOPE_IDENTITY() AS decimal(18,0))" : ""), MakeParams(neu[i], id, includeId: !IdentityId, includeUsername: HasAudit), IdentityId);
                // Writes the key back into the row object, so the caller sees the stored id and a
                // later save updates the row instead of inserting it again.
                neu[i].ID = id ?? (decimal)newId!;
            }
        }
    }

    private async Task UpdateExisting()
    {
        // Vorhandene Zeilen aktualisieren
        var geaendert = Details.Where(d => d.ID != 0).ToArray();
        if (geaendert.Any())
        {
            // The first field is the key and is left out of the SET list, so its value is used
            // only in the WHERE clause.
            var sql = "UPDATE " + DetailTable + " SET " + FieldNames.Skip(1).Concatenate((fn, end) => fn + "=@" + fn + (end ? "" : ",")); //  The Id is not updated
            if(HasAudit) sql += ",Updatedatum=GETDATE(),Username=@Username";

            // The @FKName parameter is produced only from FieldNames and the Evaluator, so the
            // parent key column has to be one of the fields.
            sql += $" WHERE {FieldNames[0]}=@{FieldNames[0]} AND {FKName}=@{FKName}";
            foreach (var det in geaendert)
            {
                // Runs one statement per changed row.
                await ExecuteDetail(sql, MakeParams(det, includeUsername: HasAudit));
            }
        }
    }
}
