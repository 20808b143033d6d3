/*
 * Extends KVDto with seven flags, each of which holds true, false, or null until it is answered.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class KVPDto : KVDto
{
    public bool? Ambulant { get; set; }
    public bool? Dental { get; set; }
    public bool? KHT { get; set; }
    public bool? KT { get; set; }
    public bool? Kur { get; set; }
    public bool? Stationaer { get; set; }
    public bool? Zusatz { get; set; }
}
