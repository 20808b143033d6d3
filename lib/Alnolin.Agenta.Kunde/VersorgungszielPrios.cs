/*
 * Holds one integer priority for each of the six provision goals in VersorgungszieleDto.
 */
namespace Alnolin.Agenta.Kunde;

/// <summary>The priorities of the provision goals.</summary>
public class VersorgungszielPrios
{
    public int Krankheit { get; set; }
    public int Hinterbliebene { get; set; }
    public int Ruhestand { get; set; }
    public int Berufsunfaehigkeit { get; set; }
    public int Pflegefall { get; set; }
    public int Unfall { get; set; }
}
