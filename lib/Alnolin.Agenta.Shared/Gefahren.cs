/*
 * Holds a hazard id with three decimal amounts.
 */
namespace Alnolin.Agenta.Shared;

public class Gefahren
{
    public decimal Betriebsunterbrechung { get; set; }
    public int GefahrenID { get; set; }
    public decimal SB { get; set; }
    public decimal VS { get; set; }
}
