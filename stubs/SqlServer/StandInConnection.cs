// Stand-in for SQL Server: a DbConnection (with its command, parameters, transaction and reader)
// that the code uses where it would use SqlConnection. It runs on PostgreSQL through Npgsql; each
// command translates its T-SQL text when it executes (TSqlTranslator), sends strings untyped,
// enums as numbers and null as DBNull, and reads COUNT(*) back as int as SQL Server does.
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

public sealed class StandInConnection(NpgsqlConnection inner) : DbConnection
{
    public NpgsqlConnection Inner { get; } = inner;

    [AllowNull]
    public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
    public override string Database => Inner.Database;
    public override string DataSource => Inner.DataSource;
    public override string ServerVersion => Inner.ServerVersion;
    public override ConnectionState State => Inner.State;
    public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
    public override void Open() => Inner.Open();
    public override Task OpenAsync(CancellationToken cancellationToken) => Inner.OpenAsync(cancellationToken);
    public override void Close() => Inner.Close();
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
        new StandInTransaction(this, Inner.BeginTransaction(isolationLevel));
    protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };

    protected override void Dispose(bool disposing)
    {
        if (disposing) Inner.Dispose();
        base.Dispose(disposing);
    }
}

public sealed class StandInTransaction(StandInConnection connection, NpgsqlTransaction inner) : DbTransaction
{
    public NpgsqlTransaction Inner { get; } = inner;
    protected override DbConnection DbConnection => connection;
    public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
    public override void Commit() => Inner.Commit();
    public override void Rollback() => Inner.Rollback();

    protected override void Dispose(bool disposing)
    {
        if (disposing) Inner.Dispose();
        base.Dispose(disposing);
    }
}

public sealed class StandInCommand : DbCommand
{
    readonly StandInParameterCollection parameters = new();

    [AllowNull] public override string CommandText { get; set; } = "";
    public override int CommandTimeout { get; set; } = 30;
    public override CommandType CommandType { get; set; } = CommandType.Text;
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }
    protected override DbConnection? DbConnection { get; set; }
    protected override DbParameterCollection DbParameterCollection => parameters;
    protected override DbTransaction? DbTransaction { get; set; }
    /// <summary>
    /// Cancel does nothing here, unlike SqlCommand, which asks the server to stop the running
    /// command.
    /// </summary>
    public override void Cancel() { }
    /// <summary>
    /// Prepare does nothing, unlike SqlCommand, which prepares the statement on the server; each
    /// execution builds and sends the text anew.
    /// </summary>
    public override void Prepare() { }
    protected override DbParameter CreateDbParameter() => new StandInParameter();

    /// <summary>The Npgsql command that runs this command's translated text.</summary>
    NpgsqlCommand Build()
    {
        var connection = (StandInConnection)(Connection ?? throw new InvalidOperationException("Connection is not set."));
        // A stored procedure goes as an EXEC statement, with every parameter passed by name,
        // through the translator. SqlClient makes a remote procedure call instead.
        string sql = CommandType == CommandType.StoredProcedure
            ? $"EXEC {CommandText} " + string.Join(", ", parameters.Items.Select(p => $"@{Bare(p.ParameterName)} = @{Bare(p.ParameterName)}"))
            : CommandText;
        var cmd = new NpgsqlCommand(TSqlTranslator.Translate(sql), connection.Inner, ((StandInTransaction?)Transaction)?.Inner)
        {
            CommandTimeout = CommandTimeout,
        };
        foreach (var p in parameters.Items)
        {
            object? value = p.Value;
            if (value is Enum e) value = Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()));
            // PostgreSQL text cannot hold U+0000: the char '\0' (a char property never set) goes as NULL
            if (value is char c) value = c == '\0' ? DBNull.Value : c.ToString();
            var np = new NpgsqlParameter(Bare(p.ParameterName), value ?? DBNull.Value) { Direction = p.Direction };
            if (value is null or DBNull && p.DbType != DbType.String) np.DbType = p.DbType; // a null typed by its DbType, as SqlClient sends it
            else if (value is null or DBNull or string) np.NpgsqlDbType = NpgsqlDbType.Unknown;
            cmd.Parameters.Add(np);
        }
        return cmd;
    }

    static string Bare(string name) => name.TrimStart('@', ':');

    void CopyOutputs(NpgsqlCommand cmd)
    {
        foreach (var p in parameters.Items.Where(p => p.Direction != ParameterDirection.Input))
            p.Value = cmd.Parameters[Bare(p.ParameterName)].Value;
    }

    public override int ExecuteNonQuery()
    {
        using var cmd = Build();
        int n = cmd.ExecuteNonQuery();
        CopyOutputs(cmd);
        return n;
    }

    public override async Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
    {
        await using var cmd = Build();
        int n = await cmd.ExecuteNonQueryAsync(cancellationToken);
        CopyOutputs(cmd);
        return n;
    }

    public override object? ExecuteScalar()
    {
        using var reader = ExecuteDbDataReader(CommandBehavior.Default);
        return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
    }

    public override async Task<object?> ExecuteScalarAsync(CancellationToken cancellationToken)
    {
        await using var reader = await ExecuteDbDataReaderAsync(CommandBehavior.Default, cancellationToken);
        return await reader.ReadAsync(cancellationToken) && reader.FieldCount > 0 ? reader.GetValue(0) : null;
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) =>
        new StandInDataReader(Build().ExecuteReader(behavior), CommandText);

    protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken) =>
        new StandInDataReader(await Build().ExecuteReaderAsync(behavior, cancellationToken), CommandText);
}

public sealed class StandInParameter : DbParameter
{
    public override DbType DbType { get; set; } = DbType.String;
    public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    public override bool IsNullable { get; set; } = true;
    [AllowNull] public override string ParameterName { get; set; } = "";
    /// <summary>
    /// Build never reads Size, so a value longer than it is sent whole, where SqlClient cuts it to
    /// Size.
    /// </summary>
    public override int Size { get; set; }
    [AllowNull] public override string SourceColumn { get; set; } = "";
    public override bool SourceColumnNullMapping { get; set; }
    public override object? Value { get; set; }
    public override void ResetDbType() => DbType = DbType.String;
}

public sealed class StandInParameterCollection : DbParameterCollection
{
    internal readonly List<StandInParameter> Items = [];

    public override int Count => Items.Count;
    public override object SyncRoot => Items;
    public override int Add(object value) { Items.Add((StandInParameter)value); return Items.Count - 1; }
    public override void AddRange(Array values) { foreach (var v in values) Add(v); }
    public override void Clear() => Items.Clear();
    public override bool Contains(object value) => Items.Contains((StandInParameter)value);
    public override bool Contains(string value) => IndexOf(value) >= 0;
    public override void CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
    public override IEnumerator GetEnumerator() => Items.GetEnumerator();
    public override int IndexOf(object value) => Items.IndexOf((StandInParameter)value);
    public override int IndexOf(string parameterName) =>
        Items.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@'), parameterName.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
    public override void Insert(int index, object value) => Items.Insert(index, (StandInParameter)value);
    public override void Remove(object value) => Items.Remove((StandInParameter)value);
    public override void RemoveAt(int index) => Items.RemoveAt(index);
    public override void RemoveAt(string parameterName) => Items.RemoveAt(IndexOf(parameterName));
    protected override DbParameter GetParameter(int index) => Items[index];
    protected override DbParameter GetParameter(string parameterName) => Items[IndexOf(parameterName)];
    protected override void SetParameter(int index, DbParameter value) => Items[index] = (StandInParameter)value;
    protected override void SetParameter(string parameterName, DbParameter value) => Items[IndexOf(parameterName)] = (StandInParameter)value;
}

/// <summary>
/// Reads like SqlDataReader: an unnamed COUNT(*) (bigint "count" in PostgreSQL) comes back as int,
/// a tinyint (smallint in PostgreSQL; the schema names them Typ) as byte, and column names take the spelling of the command's text where it names them,
/// else that of db/*.sql (PostgreSQL folds them to lower case).
/// </summary>
public sealed class StandInDataReader(NpgsqlDataReader inner, string commandText) : DbDataReader
{
    readonly Dictionary<int, string> names = [];

    /// <summary>
    /// Any bigint column that PostgreSQL names count, an aliased one included, reads as int.
    /// GetValue and GetInt32 then throw OverflowException above int.MaxValue.
    /// </summary>
    bool IsCount(int i) => inner.GetFieldType(i) == typeof(long) && inner.GetName(i) == "count";
    // tinyint is smallint in PostgreSQL, which reports no trace of it: the schema's tinyint columns are all named Typ.
    bool IsTinyint(int i) => inner.GetFieldType(i) == typeof(short) && inner.GetName(i) == "typ";

    public override string GetName(int ordinal)
    {
        if (names.TryGetValue(ordinal, out var name)) return name;
        name = inner.GetName(ordinal);
        var m = System.Text.RegularExpressions.Regex.Match(commandText, $@"(?<![\w@]){System.Text.RegularExpressions.Regex.Escape(name)}(?!\w)",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // An unnamed COUNT(*) keeps the name count here, where SqlDataReader gives an empty name.
        return names[ordinal] = name == "count" ? name : m.Success ? m.Value : StandInDatabase.Spellings.GetValueOrDefault(name, name);
    }

    public override Type GetFieldType(int ordinal) => IsCount(ordinal) ? typeof(int) : IsTinyint(ordinal) ? typeof(byte) : inner.GetFieldType(ordinal);
    public override object GetValue(int ordinal) =>
        inner.IsDBNull(ordinal) ? inner.GetValue(ordinal)
        : IsCount(ordinal) ? checked((int)inner.GetInt64(ordinal))
        : IsTinyint(ordinal) ? checked((byte)inner.GetInt16(ordinal))
        : inner.GetValue(ordinal);
    public override int GetValues(object[] values)
    {
        int n = Math.Min(values.Length, FieldCount);
        for (int i = 0; i < n; i++) values[i] = GetValue(i);
        return n;
    }
    public override T GetFieldValue<T>(int ordinal) =>
        IsCount(ordinal) ? (T)Convert.ChangeType(GetValue(ordinal), Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)) : inner.GetFieldValue<T>(ordinal);
    public override int GetInt32(int ordinal) => IsCount(ordinal) ? checked((int)inner.GetInt64(ordinal)) : inner.GetInt32(ordinal);
    public override int GetOrdinal(string name)
    {
        for (int i = 0; i < FieldCount; i++)
            if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
        return inner.GetOrdinal(name);
    }

    public override DataTable? GetSchemaTable()
    {
        var table = inner.GetSchemaTable();
        if (table == null) return null;
        foreach (DataRow row in table.Rows)
        {
            int i = (int)row["ColumnOrdinal"];
            row["ColumnName"] = GetName(i);
            row["DataType"] = GetFieldType(i);
        }
        return table;
    }

    public override object this[int ordinal] => GetValue(ordinal);
    public override object this[string name] => GetValue(GetOrdinal(name));
    public override int Depth => inner.Depth;
    public override int FieldCount => inner.FieldCount;
    public override bool HasRows => inner.HasRows;
    public override bool IsClosed => inner.IsClosed;
    public override int RecordsAffected => inner.RecordsAffected;
    public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
    public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
    public override long GetBytes(int ordinal, long dataOffset, byte[]? buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
    public override char GetChar(int ordinal) => inner.GetChar(ordinal);
    public override long GetChars(int ordinal, long dataOffset, char[]? buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
    /// <summary>
    /// Type names are PostgreSQL's, and count gives "integer", where SqlDataReader gives SQL Server
    /// names such as int.
    /// </summary>
    public override string GetDataTypeName(int ordinal) => IsCount(ordinal) ? "integer" : inner.GetDataTypeName(ordinal);
    public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
    public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
    public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
    public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
    public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
    public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
    public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
    public override string GetString(int ordinal) => inner.GetString(ordinal);
    public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
    public override Task<bool> IsDBNullAsync(int ordinal, CancellationToken cancellationToken) => inner.IsDBNullAsync(ordinal, cancellationToken);
    public override bool NextResult() { names.Clear(); return inner.NextResult(); }
    public override Task<bool> NextResultAsync(CancellationToken cancellationToken) { names.Clear(); return inner.NextResultAsync(cancellationToken); }
    public override bool Read() => inner.Read();
    public override Task<bool> ReadAsync(CancellationToken cancellationToken) => inner.ReadAsync(cancellationToken);
    public override IEnumerator GetEnumerator() => new DbEnumerator(this);
    public override void Close() => inner.Close();

    protected override void Dispose(bool disposing)
    {
        if (disposing) inner.Dispose();
        base.Dispose(disposing);
    }
}
