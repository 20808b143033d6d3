/*
 * Looks up the list stored for an id and returns a new empty list, not stored in the dictionary,
 * when the id is absent.
 */
using System.Collections.Generic;

namespace Alnolin.Agenta.DB;

public static class DictionaryEx
{
    public static List<T> GetList<T>(this Dictionary<decimal, List<T>> x, decimal id)
    {
        if(!x.TryGetValue(id, out var liste))
        {
            return new List<T>();
        }

        return liste;
    }
}
