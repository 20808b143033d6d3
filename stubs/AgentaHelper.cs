// Stand-in for the maker's rights service (not part of this project): a plain stand-in
// that grants every employee asked about read and write rights on every id asked about.
using Alnolin.DBSpecial.Helper;

namespace Alnolin.DBSpecial.Domain.Helper;

public static class AgentaHelper
{
    public static Dictionary<decimal, Berechtigungen> GetBerechtigungen(decimal maid, string entitaet, params decimal[] ids)
        => ids.Distinct().ToDictionary(id => id, _ => Berechtigungen.Lesen | Berechtigungen.Schreiben);
}
