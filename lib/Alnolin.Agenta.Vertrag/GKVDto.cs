/*
 * Extends VertragsDto with optional contribution amounts and flags. GKVID is the only non-nullable
 * field and reads 0 until set.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class GKVDto : VertragsDto
{
    public decimal? BeitragAN { get; set; }
    public bool? Familienversichert { get; set; }
    public decimal GKVID { get; set; }
    public decimal? KVBeitrag { get; set; }
    public int? LFZ { get; set; }
    public decimal? PVBeitrag { get; set; }
    public decimal? PVSatz { get; set; }
    public decimal? VPID { get; set; }
    public bool? Wahltarif { get; set; }
}
