using System.Data;

namespace BJ.DB;

/// <summary>Typed reads from DataRows and DataTables.</summary>
public static class DataRowExtension
{
    /// <summary>Reads a column as T; DBNull gives default.</summary>
    public static T Get<T>(this DataRow row, string column) => row.Get(column, default(T)!);

    /// <summary>Reads a column as T; DBNull gives defaultValue. Numbers convert to the asked type, enums included.</summary>
    public static T Get<T>(this DataRow row, string column, T defaultValue)
    {
        object value = row[column];
        return value is DBNull ? defaultValue : ConvertTo<T>(value);
    }

    /// <summary>Reads a column as T, the default named first; DBNull gives defaultValue.</summary>
    public static T Get<T>(this DataRow row, T defaultValue, string column) where T : struct => row.Get<T>(column, defaultValue);

    /// <summary>Reads a column as text; DBNull gives null.</summary>
    public static string? Get(this DataRow row, string column) => row[column] is DBNull ? null : Convert.ToString(row[column]);

    public static string fs(this DataRow row, string column) => row.Get<string>(column);

    public static decimal fd(this DataRow row, string column) => row.Get<decimal>(column);

    public static DateTime ft(this DataRow row, string column) => row.Get<DateTime>(column);

    public static long les(this DataRow row, string column) => row.Get<long>(column);

    /// <summary>One column of every row as a list.</summary>
    public static List<T> AsList<T>(this DataTable table, string column, bool distinct = false)
    {
        var list = table.Rows.Cast<DataRow>().Select(r => r.Get<T>(column));
        return (distinct ? list.Distinct() : list).ToList();
    }

    /// <summary>The first column as key, the second as value; a repeated key throws when requireUnique is set, else the last one wins.</summary>
    public static Dictionary<K, V> AsDictionary<K, V>(this DataTable table, bool requireUnique = false) where K : notnull
    {
        var result = new Dictionary<K, V>();
        foreach (DataRow row in table.Rows)
        {
            K key = ConvertTo<K>(row[0]);
            V value = row[1] is DBNull ? default! : ConvertTo<V>(row[1]);
            if (requireUnique)
                result.Add(key, value);
            else
                result[key] = value;
        }
        return result;
    }

    /// <summary>Each row as a new T, columns matched to writable properties by name, ignoring case.</summary>
    public static List<T> ToObjects<T>(this DataTable table) where T : new()
    {
        var props = typeof(T).GetProperties().Where(p => p.CanWrite).ToArray();
        var result = new List<T>();
        foreach (DataRow row in table.Rows)
        {
            var item = new T();
            foreach (DataColumn col in table.Columns)
            {
                var prop = props.FirstOrDefault(p => p.Name.Equals(col.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (prop != null && row[col] is not DBNull)
                    prop.SetValue(item, ConvertTo(row[col], prop.PropertyType));
            }
            result.Add(item);
        }
        return result;
    }

    internal static T ConvertTo<T>(object value) => (T)ConvertTo(value, typeof(T))!;

    internal static object? ConvertTo(object? value, Type type)
    {
        if (value is null or DBNull) return null;
        Type target = Nullable.GetUnderlyingType(type) ?? type;
        if (target.IsInstanceOfType(value)) return value;
        if (target.IsEnum)
        {
            if (value is string s && s.Length == 1 && !char.IsDigit(s[0]))
                return Enum.ToObject(target, s[0]);
            return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target)));
        }
        if (target == typeof(string) && value is not IConvertible)
            return value.ToString();
        if (target == typeof(char) && value is string str)
            return str.Length == 0 ? '\0' : str[0];
        return Convert.ChangeType(value, target);
    }
}
