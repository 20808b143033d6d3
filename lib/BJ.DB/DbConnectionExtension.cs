/*
 * Runs SQL on a DbConnection asynchronously, building each command through
 * IDbConnectionExtension.CreateCommand, which binds the name and value pairs. Queries go through
 * Load, which opens a reader, copies all rows into a DataTable and then disposes reader and
 * command. ExecuteNonQueryExAsync returns the affected row count, and the list and dictionary
 * helpers convert a filled table. Overloads without a transaction pass null, NewCommand hands out
 * an unrun command, and Inject works with synchronous commands.
 */
using System.Data;
using System.Data.Common;

namespace BJ.DB;

/// <summary>Asynchronous commands on a DbConnection; parameters as in IDbConnectionExtension.</summary>
public static class DbConnectionExtension
{
    public static Task<DataTable> FillAsync(this DbConnection connection, string sql, DbTransaction? transaction, params object?[] nameValues)
        => Load(Command(connection, sql, transaction, nameValues));

    /// <summary>The same with a command timeout in seconds.</summary>
    public static Task<DataTable> FillAsync(this DbConnection connection, string sql, DbTransaction? transaction, int timeout, params object?[] nameValues)
    {
        var cmd = Command(connection, sql, transaction, nameValues);
        // Set after the command is built and before Load runs it; the unit is seconds.
        cmd.CommandTimeout = timeout;
        return Load(cmd);
    }

    public static Task<DataTable> FillAsync(this DbConnection connection, string sql, params object?[] nameValues)
        => connection.FillAsync(sql, null, nameValues);

    /// <summary>Runs a stored procedure and returns its rows.</summary>
    public static Task<DataTable> FillProcAsync(this DbConnection connection, string procedure, DbTransaction? transaction, params object?[] nameValues)
    {
        var cmd = Command(connection, procedure, transaction, nameValues);
        // CommandText now holds a procedure name, and the parameters bind by name to the
        // procedure's own.
        cmd.CommandType = CommandType.StoredProcedure;
        return Load(cmd);
    }

    /// <summary>Runs the command, disposes it and returns its rows.</summary>
    private static async Task<DataTable> Load(DbCommand command)
    {
        // Owning the command here means it is disposed even when the reader fails to open.
        await using var cmd = command;
        await using var reader = await cmd.ExecuteReaderAsync();
        var table = new DataTable();
        // DataTable.Load reads every row synchronously, and the filled table stays usable after
        // reader and command are disposed.
        table.Load(reader);
        return table;
    }

    public static async Task<int> ExecuteNonQueryExAsync(this DbConnection connection, string sql, DbTransaction? transaction, params object?[] nameValues)
    {
        await using var cmd = Command(connection, sql, transaction, nameValues);
        return await cmd.ExecuteNonQueryAsync();
    }

    public static Task<int> ExecuteNonQueryExAsync(this DbConnection connection, string sql, params object?[] nameValues)
        => connection.ExecuteNonQueryExAsync(sql, null, nameValues);

    public static Task<int> ExecuteNonQueryAsync(this DbConnection connection, string sql, DbTransaction? transaction, params object?[] nameValues)
        => connection.ExecuteNonQueryExAsync(sql, transaction, nameValues);

    public static Task<int> ExecuteNonQueryAsync(this DbConnection connection, string sql, params object?[] nameValues)
        => connection.ExecuteNonQueryExAsync(sql, null, nameValues);

    /// <summary>
    /// Reads column 0 of each row; a DBNull there gives default(T), such as 0 for decimal.
    /// </summary>
    public static async Task<List<T>> ExecuteListAsync<T>(this DbConnection connection, string sql, params object?[] nameValues)
        => (await connection.FillAsync(sql, null, nameValues)).AsList<T>(0);

    /// <summary>The first column as key, the second as value.</summary>
    public static async Task<Dictionary<K, V>> ExecuteDictionaryAsync<K, V>(this DbConnection connection, string sql, params object?[] nameValues) where K : notnull
        => (await connection.FillAsync(sql, null, nameValues)).AsDictionary<K, V>();

    /// <summary>Creates the temporary table and fills its one column with the ids.</summary>
    public static void Inject(this DbConnection connection, IEnumerable<decimal> ids, string tempTable, string column)
    {
        // Runs synchronously with no transaction and one INSERT per id: {5, 7, 7} gives a CREATE
        // and three INSERTs, the repeated 7 included. The table and column names go into the text
        // as given.
        IDbConnectionExtension.ExecuteNonQueryEx(connection, $"CREATE TABLE {tempTable} ({column} decimal(18,0))", null);
        foreach (decimal id in ids)
            IDbConnectionExtension.ExecuteNonQueryEx(connection, $"INSERT INTO {tempTable} ({column}) VALUES (@ID)", null, "@ID", id);
    }

    /// <summary>A command with its parameters, not yet run; the caller disposes it.</summary>
    public static DbCommand NewCommand(this DbConnection connection, string sql, params object?[] nameValues)
        => Command(connection, sql, null, nameValues);

    /// <summary>
    /// The cast holds because a DbConnection's CreateCommand returns a DbCommand.
    /// </summary>
    private static DbCommand Command(DbConnection connection, string sql, DbTransaction? transaction, object?[] nameValues)
        => (DbCommand)IDbConnectionExtension.CreateCommand(connection, sql, transaction, nameValues);
}
