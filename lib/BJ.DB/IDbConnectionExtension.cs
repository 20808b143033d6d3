/*
 * Synchronous ADO.NET helpers on IDbConnection. CreateCommand builds each command with its text,
 * transaction and parameters, and the Execute, ExecuteEx and Fill methods run that command and
 * dispose it. Fill's DataTable also feeds ExecuteList and FillAsync. AsList converts the values
 * through DataRowExtension.ConvertTo.
 */
using System.Data;

namespace BJ.DB;

/// <summary>
/// Commands on any ADO.NET connection. Parameters come as alternating "@Name", value pairs
/// (a value may be null, which is sent as DBNull) or as one object[] holding those pairs.
/// </summary>
public static class IDbConnectionExtension
{
    public static int ExecuteNonQueryEx(this IDbConnection connection, string sql, IDbTransaction? transaction, params object?[] nameValues)
    {
        // The using disposes the command once ExecuteNonQuery returns or throws; the result is the
        // provider's count of affected rows.
        using var cmd = connection.CreateCommand(sql, transaction, nameValues);
        return cmd.ExecuteNonQuery();
    }

    public static int ExecuteNonQuery(this IDbConnection connection, string sql, IDbTransaction? transaction, params object?[] nameValues)
        => connection.ExecuteNonQueryEx(sql, transaction, nameValues);

    public static int ExecuteNonQuery(this IDbConnection connection, string sql, params object?[] nameValues)
        => connection.ExecuteNonQueryEx(sql, null, nameValues);

    public static int Execute(this IDbConnection connection, string sql, params object?[] nameValues)
        => connection.ExecuteNonQueryEx(sql, null, nameValues);

    /// <summary>The first column of the first row, or null when there is none.</summary>
    public static object? ExecuteEx(this IDbConnection connection, string sql, IDbTransaction? transaction, params object?[] nameValues)
    {
        using var cmd = connection.CreateCommand(sql, transaction, nameValues);
        // No row gives null, while a first cell holding SQL NULL comes back as DBNull.Value.
        return cmd.ExecuteScalar();
    }

    public static DataTable Fill(this IDbConnection connection, string sql, IDbTransaction? transaction, params object?[] nameValues)
    {
        using var cmd = connection.CreateCommand(sql, transaction, nameValues);
        using var reader = cmd.ExecuteReader();
        var table = new DataTable();
        table.Load(reader);
        return table;
    }

    public static DataTable Fill(this IDbConnection connection, string sql, params object?[] nameValues)
        => connection.Fill(sql, null, nameValues);

    /// <summary>
    /// Runs the query synchronously and wraps the finished table, so the caller waits for the whole
    /// query before it gets the task.
    /// </summary>
    public static Task<DataTable> FillAsync(this IDbConnection connection, string sql, params object?[] nameValues)
        => Task.FromResult(connection.Fill(sql, null, nameValues));

    /// <summary>The first column of every row.</summary>
    public static List<T> ExecuteList<T>(this IDbConnection connection, string sql, params object?[] nameValues)
        => connection.Fill(sql, null, nameValues).AsList<T>(0);

    /// <summary>
    /// DBNull becomes default(T) first. ConvertTo returns null for it, and casting that null to a
    /// value type such as decimal would throw.
    /// </summary>
    internal static List<T> AsList<T>(this DataTable table, int column)
        => table.Rows.Cast<DataRow>().Select(r => r[column] is DBNull ? default! : DataRowExtension.ConvertTo<T>(r[column])).ToList();

    public static IDbCommand CreateCommand(this IDbConnection connection, string sql, IDbTransaction? transaction, params object?[] nameValues)
    {
        var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Transaction = transaction;
        // Names must be strings, else the cast throws; a trailing name without a value is skipped,
        // so ("@A", 1, "@B") binds only @A.
        for (int i = 0; i + 1 < nameValues.Length; i += 2)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = (string)nameValues[i]!;
            // A C# null goes as DBNull.Value, the ADO.NET value for SQL NULL.
            p.Value = nameValues[i + 1] ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }
        return cmd;
    }
}
