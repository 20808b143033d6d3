namespace BJ.Collections;

public static class IEnumerableHelper
{
    /// <summary>Joins the items, each behind the prefix, with the separator between them: {1, 2} with ", " and "@" give "@1, @2".</summary>
    public static string Concatenate<T>(this IEnumerable<T> items, string separator = ",", string prefix = "")
        => string.Join(separator, items.Select(i => prefix + i));

    /// <summary>Joins what format makes of each item; its second argument tells whether the item is the last one.</summary>
    public static string Concatenate<T>(this IEnumerable<T> items, Func<T, bool, string> format)
    {
        var list = items.ToList();
        return string.Concat(list.Select((item, i) => format(item, i == list.Count - 1)));
    }

    /// <summary>The text without the given characters.</summary>
    public static string Filter(this string text, char[] remove)
        => new(text.Where(c => !remove.Contains(c)).ToArray());
}
