/*
 * Holds a person's asset investment attitude as one integer answer for each of eight questions.
 */
namespace Alnolin.Agenta.Kunde;

/// <summary>Asset investment attitude of a person (answers to eight questions).</summary>
public class AMVermoegenDto
{
    /// <summary>
    /// ID is decimal while Person is an int, so a decimal person id must be converted to fill it.
    /// </summary>
    public decimal ID { get; set; }
    public int Person { get; set; }
    public int Einstellung { get; set; }
    public int SchwankungenGering { get; set; }
    public int SchwankungenGross { get; set; }
    public int Stabilitaet { get; set; }
    public int Ertraege { get; set; }
    public int Risiken { get; set; }
    public int Veraenderungen { get; set; }
    public int NeueSituationen { get; set; }
}
