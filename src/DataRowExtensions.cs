namespace Alnolin.Agenta.DB;
using System.Data;

public static class DataRowExtensions
{
    /// <summary>
    /// Returns defaultValue for DBNull and for blank strings. Other values are converted with
    /// Convert.ChangeType, which throws when no conversion exists.
    /// </summary>
    public static T? GetSafe<T>(this DataRow row, string columnName, T? defaultValue = default)
    {
        object value = row[columnName];
        if (value == DBNull.Value) return defaultValue;

        if (value is string s && string.IsNullOrWhiteSpace(s)) return defaultValue;

        // Nullable targets are converted to their underlying type. Example: int? is handled as
        // int.
        Type targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

        if (targetType.IsEnum)
        {
            // Falls der Wert ein String wie "Aktiv" ist, KEIN Parse versuchen, 
            // sondern rohen Wert (int) an Enum.ToObject übergeben.
            Type underlyingType = Enum.GetUnderlyingType(targetType);
            // The value is converted to the enum's underlying type, so a numeric string like "3"
            // works. A name like "Aktiv" throws here.
            var intVal = Convert.ChangeType(value, underlyingType);
            return (T)Enum.ToObject(targetType, intVal);
        }

        return (T)Convert.ChangeType(value, targetType);
    }
}
