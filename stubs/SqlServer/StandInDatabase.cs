// Stand-in for SQL Server: a fresh database on the PostgreSQL server that stubs/SqlServer/start
// runs (127.0.0.1, port AGENTA_PG_PORT, default 55433). It holds compat.sql and the repository's
// db/*.sql (T-SQL, run through TSqlTranslator) and hands out open StandInConnections; it is also
// the IFib4ConnectionFactory that SearchCacheService takes in place of the SQL Server one.
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Alnolin.Agenta.DB;
using Npgsql;

namespace SqlServerStandIn;

public sealed class StandInDatabase : IFib4ConnectionFactory, IDisposable
{
    static readonly object TemplateLock = new();
    static string? template;

    public string Name { get; }
    public string ConnectionString { get; }

    StandInDatabase(string name)
    {
        Name = name;
        ConnectionString = Server(name);
    }

    /// <summary>Creates a fresh database (a copy of the schema) with a unique name.</summary>
    public static StandInDatabase Create()
    {
        string tpl = Template();
        var db = new StandInDatabase("agenta_" + Guid.NewGuid().ToString("N")[..16]);
        Admin($"CREATE DATABASE {db.Name} TEMPLATE {tpl}");
        return db;
    }

    /// <summary>An open connection to this database; the caller disposes it.</summary>
    public StandInConnection OpenConnection()
    {
        var connection = new StandInConnection(new NpgsqlConnection(ConnectionString));
        connection.Open();
        return connection;
    }

    public async Task<IDbConnection> Open()
    {
        var connection = new StandInConnection(new NpgsqlConnection(ConnectionString));
        await connection.OpenAsync();
        return connection;
    }

    public void Dispose()
    {
        using (var c = new NpgsqlConnection(ConnectionString)) NpgsqlConnection.ClearPool(c);
        Admin($"DROP DATABASE IF EXISTS {Name} WITH (FORCE)");
    }

    static string Server(string database)
    {
        string port = Environment.GetEnvironmentVariable("AGENTA_PG_PORT") is { Length: > 0 } p ? p : "55433";
        return $"Host=127.0.0.1;Port={port};Username=postgres;Database={database};Options=-c datestyle=ISO,DMY;Include Error Detail=true";
    }

    static void Admin(string sql)
    {
        using var c = new NpgsqlConnection(Server("postgres"));
        c.Open();
        using var cmd = new NpgsqlCommand(sql, c);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// The database that each fresh one copies: compat.sql, then db/*.sql (the tables) and db/objects/*.sql (views, functions,
    /// procedures), each in name order. It is named
    /// after a hash of those files and of the stand-in's build (the translator), so it is built once for each version of both.
    /// </summary>
    static string Template()
    {
        lock (TemplateLock)
        {
            if (template != null) return template;
            var scripts = new List<(string Name, string Sql)> { ("compat.sql", Compat()) };
            foreach (string folder in new[] { DbFolder(), Path.Combine(DbFolder(), "objects") })
                scripts.AddRange(Directory.GetFiles(folder, "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
                    .Select(f => (Path.GetFileName(f), File.ReadAllText(f))));
            foreach (var (_, sql) in scripts.Skip(1))
                foreach (Match m in Regex.Matches(sql, @"\[([^\]\r\n]+)\]|\b[A-Za-z_]\w*\b"))
                    Spellings.TryAdd((m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToLowerInvariant(), m.Groups[1].Success ? m.Groups[1].Value : m.Value);
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\0", scripts.Select(s => s.Name + "\0" + s.Sql)) + typeof(TSqlTranslator).Module.ModuleVersionId)))[..16].ToLowerInvariant();
            string name = "agenta_tpl_" + hash;
            using var admin = new NpgsqlConnection(Server("postgres"));
            admin.Open();
            if (new NpgsqlCommand($"SELECT 1 FROM pg_database WHERE datname = '{name}'", admin).ExecuteScalar() == null)
            {
                string building = "agenta_build_" + Guid.NewGuid().ToString("N")[..16];
                new NpgsqlCommand($"CREATE DATABASE {building}", admin).ExecuteNonQuery();
                using (var c = new NpgsqlConnection(Server(building)))
                {
                    c.Open();
                    foreach (var (file, sql) in scripts)
                        foreach (string batch in Regex.Split(sql, @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim().Length > 0))
                        {
                            try { new NpgsqlCommand(file == "compat.sql" ? batch : TSqlTranslator.Translate(batch), c).ExecuteNonQuery(); }
                            catch (PostgresException e) { throw new InvalidOperationException($"{file}: {e.MessageText}\n{batch}", e); }
                        }
                    NpgsqlConnection.ClearPool(c);
                }
                try { new NpgsqlCommand($"ALTER DATABASE {building} RENAME TO {name}", admin).ExecuteNonQuery(); }
                catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.DuplicateDatabase)
                {
                    new NpgsqlCommand($"DROP DATABASE {building} WITH (FORCE)", admin).ExecuteNonQuery();
                }
            }
            return template = name;
        }
    }

    /// <summary>Each name of db/*.sql as it is first spelled there, by its lower case: the spelling of a column that a
    /// SELECT * reads (PostgreSQL folds it to lower case; SQL Server gives it as the table or view defines it).</summary>
    internal static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> Spellings = new();

    static string Compat()
    {
        using var s = typeof(StandInDatabase).Assembly.GetManifestResourceStream("SqlServerStandIn.compat.sql")!;
        return new StreamReader(s).ReadToEnd();
    }

    /// <summary>db/ beside Agenta.sln, found by walking up from the running program.</summary>
    static string DbFolder()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Agenta.sln"))) return Path.Combine(dir.FullName, "db");
        throw new DirectoryNotFoundException("Agenta.sln not found above " + AppContext.BaseDirectory);
    }
}
