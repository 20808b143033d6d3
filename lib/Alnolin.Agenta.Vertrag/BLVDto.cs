/*
 * Extends VertragsDto with an id, a Risikoorte list that starts empty, and two optional amounts.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class BLVDto : VertragsDto
{
    public int BLVID { get; set; }
    public List<int> Risikoorte { get; set; } = [];
    public decimal? Selbstbeteiligung { get; set; }
    public decimal? Versicherungssumme { get; set; }
}
