/*
 * Converts any object to text, falling back to a default for null.
 */
namespace Alnolin.Agenta.DB;


public static class ObjectExtensions
{
    public static string ToStringSafe(this object obj, string defaultValue = "")
    {
        return obj?.ToString() ?? defaultValue;
    }
}
