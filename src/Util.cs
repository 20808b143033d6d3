/*
 * Supplies shared database helpers: an exception that can carry a Key beside its message, key
 * generators that take a table's current maximum plus one, an upsert of those counters into
 * Tabellen, and a reflection-based copy of a DataRow into an object. The key helpers pass their
 * optional transaction to each query, so the read runs inside the caller's transaction.
 * UpdateTabellen numbers its own new rows with NewId, and GetItem calls SetProperty for every
 * matched column.
 */
using System.Data;
using BJ.DB;

namespace Alnolin.Agenta.DB;

[Serializable]
public class ValidationException : Exception
{
    public ValidationException() { }

    public ValidationException(string message)
        : base(message) { }

    public ValidationException(string message, Exception inner)
        : base(message, inner) { }

    protected ValidationException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context
    )
        : base(info, context) { }

    /// <summary>
    /// With two strings the first becomes Key and the second the message; the other constructors
    /// leave Key null.
    /// </summary>
    public ValidationException(string Key, string message)
        : base(message)
    {
        this.Key = Key;
    }

    public string Key { get; set; } = null!;
}

public class Util
{
    /// <summary>Liefert eine neue ID für eine Tabelle.</summary>
    /// <param name="IdField">Falls es nicht ID ist</param>
    public static decimal NewId(
        IDbConnection Connection,
        IDbTransaction? Transaction,
        string table,
        string IdField = "ID"
    )
    {
        // ISNULL turns an empty table's NULL maximum into 0, so the first ID is 1; with a maximum
        // of 41 the result is 42. Table and column names go into the SQL text as given.
        string sql = $"SELECT ISNULL(MAX({IdField}), 0) + 1 FROM {table}";
        return Convert.ToDecimal(Connection.ExecuteEx(sql, Transaction));
    }

    /// <summary>Liefert eine neue MandantenReferenz für die fortfolgend verwendete Tabelle.</summary>
    /// <param name="NummerField">optional</param>
    public static string NewNummer(
        IDbConnection Connection,
        IDbTransaction? Transaction,
        string table,
        string NummerField = "Nummer"
    )
    {
        // The cast makes the maximum numeric rather than textual: for "9" and "10", text ordering
        // would pick "9", but the cast picks 10 and returns "11". Every value in the column must
        // convert to decimal(15,0).
        string sql = $"SELECT ISNULL(MAX(CAST({NummerField} AS decimal(15,0))), 0) + 1 FROM {table}";
        return Connection.ExecuteEx(sql, Transaction)!.ToString()!;
    }

    public static (decimal NewID, string NewNummer) NewKeys(
        IDbConnection Connection,
        IDbTransaction? Transaction,
        string table,
        string NummerField = "Nummer",
        string IDField = "ID"
    )
    {
        string sql =
            $"SELECT ISNULL(MAX({IDField}), 0) + 1 As MaxID, ISNULL(MAX(CAST({NummerField} AS decimal(15,0))), 0) + 1 As MaxNummer FROM {table}";
        DataTable dt = Connection.Fill(sql, Transaction);
        // Row 0 always exists because MAX without GROUP BY returns one row even for an empty
        // table. The (decimal) unboxing cast needs the ID column to produce a decimal, unlike
        // NewId's Convert.ToDecimal.
        return ((decimal)dt.Rows[0][0], dt.Rows[0][1].ToString()!);
    }

    public static void UpdateTabellen(
        IDbConnection Connection,
        IDbTransaction? Transaction,
        string table,
        decimal MaxID,
        string MaxNummer = "0"
    )
    {
        if (!decimal.TryParse(MaxNummer, out decimal _))
        {
            throw new Exception("MaxNummer muss numerisch sein!");
        }
        string sql = "SELECT COUNT(*) FROM Tabellen WHERE Name=@Name";
        if ((int)Connection.ExecuteEx(sql, Transaction, "@Name", table)! == 0)
        {
            decimal? newid = NewId(Connection, Transaction, "Tabellen");
            sql =
                "INSERT INTO Tabellen (ID, Name, MaxID, MaxNummer) VALUES(@ID, @Name, @MaxID, @MaxNummer)";
            _ = Connection.ExecuteNonQueryEx(
                sql,
                Transaction,
                "@ID",
                newid,
                "@Name",
                table,
                "@MaxID",
                MaxID,
                "@MaxNummer",
                decimal.Parse(MaxNummer)
            );
        }
        else
        {
            sql = "UPDATE Tabellen SET MaxID=@MaxID, MaxNummer=@MaxNummer WHERE Name=@Name";
            _ = Connection.ExecuteNonQueryEx(
                sql,
                Transaction,
                "@MaxID",
                MaxID,
                "@MaxNummer",
                MaxNummer,
                "@Name",
                table
            );
        }
    }
}

public static class DataRowEx
{
    /// <summary>Dirty getter, diese Funktion kopiert ein DataRow in eine Klasse.
    /// Bei Enums muss die Zahl in der Datenbank dem Enumvalue entsprechen (nicht dem index)</summary>
    /// <param name="r">DataRow des Datensatzes</param>
    /// <typeparam name="T">Generischer Type (Klasse) in den die Daten geschrieben werden</typeparam>
    /// <param name="IgnoreErrors">Fehler ignorieren?</param>
    /// <returns>Das befüllt Objekt</returns>
    [Obsolete(
        "Sobald Jens eine neue Version der BJ.dll auf nuget bereitstellen kann, muss diese Funktion abgeschaft werden und stattdessen GetItem aus der BJ.dll genutzt werden."
    )]
    public static T GetItem<T>(this DataRow r, bool IgnoreErrors = true)
    {
        // T needs a parameterless constructor.
        T? ret = Activator.CreateInstance<T>();
        // Column and property names must match exactly, including case. Columns with no property
        // are skipped, and properties with no column keep the value the constructor gave them.
        foreach (DataColumn item in r.Table.Columns)
        {
            foreach (System.Reflection.PropertyInfo prop in typeof(T).GetProperties())
            {
                if (prop.Name == item.ColumnName)
                {
                    // With the default IgnoreErrors true, a failed conversion is skipped; with
                    // false, the first failure throws a plain Exception and the partly filled
                    // object is lost.
                    if (!SetProperty(r[item.ColumnName], ret, prop) && !IgnoreErrors)
                    {
                        throw new Exception();
                    }
                }
            }
        }
        return ret;
    }

    [Obsolete(
        "Sobald Jens eine neue Version der BJ.dll auf nuget bereitstellen kann, muss diese Funktion abgeschaft werden und stattdessen GetItem aus der BJ.dll genutzt werden."
    )]
    private static bool SetProperty<T>(object? value, T? target, System.Reflection.PropertyInfo targetProp)
    {
        // A NULL column sets the property to null, which reflection stores as the type's default
        // for a non-nullable value type, such as 0 for int.
        if (value == null || DBNull.Value.Equals(value))
        {
            targetProp.SetValue(target, null);
            return true;
        }

        // Convert.ChangeType cannot target Nullable<T>, so an int? property is converted as int.
        Type targetType =
            Nullable.GetUnderlyingType(targetProp.PropertyType) ?? targetProp.PropertyType;
        if (targetType.IsEnum)
        {
            // Enum values are first parsed as a name or number text; if that fails the value is
            // read as a single character whose code becomes the enum number, so "A" gives 65.
            // Longer text is a failed conversion.
            if (!Enum.TryParse(targetType, value.ToString(), out object? result))
            {
                if (!char.TryParse(value.ToString(), out char zeichen))
                {
                    return false;
                }
#pragma warning disable S2066
                value = Enum.ToObject(
                    targetType,
                    (ushort)zeichen
                );
#pragma warning restore S2066
            }
            else
            {
                // Enum.TryParse also accepts numeric text that names no member, so "7" gives the
                // value 7, and the character fallback applies only to other text.
                value = result;
            }
        }

        try
        {
            // Conversion and setter errors become a false result, and GetItem decides whether to
            // throw; for example, "abc" into an int property fails here.
            targetProp.SetValue(
                target,
                Convert.ChangeType(value, targetType, null)
            );
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }
}
