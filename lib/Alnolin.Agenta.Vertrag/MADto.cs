/*
 * Extends VertragsDto with three optional flags, two amounts, a Risikoorte list that starts empty,
 * and MAID, which is non-nullable and 0 until set.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class MADto : VertragsDto
{
    public bool? Feuerversicherung { get; set; }
    public int MAID { get; set; }
    public bool? MaschinenMobil { get; set; }
    public bool? MaschinenStationaer { get; set; }
    public List<int> Risikoorte { get; set; } = [];
    public decimal? Selbstbehalt { get; set; }
    public decimal? Versicherungssumme { get; set; }
}
