/*
 * Extends VertragsDto with optional benefit figures and a person value. IPRId is non-nullable and
 * reads 0 until set.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class IPRDto : VertragsDto
{
    public int? BeitragsbefreiungAb { get; set; }
    public int? Beitragsschutz { get; set; }
    public decimal? GarRente { get; set; }
    public long IPRId { get; set; }
    public decimal? Person { get; set; }
    public int? Sofortleistung { get; set; }
    public decimal? Todesfallleistung { get; set; }
}
