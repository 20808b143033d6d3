/*
 * Holds a person's real-estate investment answers as integer codes, keyed by a decimal ID and an
 * integer person number.
 */
namespace Alnolin.Agenta.Kunde;

/// <summary>Real-estate investment attitude of a person.</summary>
public class AMImmoDto
{
    public decimal ID { get; set; }
    public int Person { get; set; }
    public int Motive { get; set; }
    public int Ziele { get; set; }
    public int Typ { get; set; }
    public int Wertentwicklung { get; set; }
    public int Erwartungen { get; set; }
    /// <summary>
    /// Risiko is the only yes/no answer; the other answers are plain integers.
    /// </summary>
    public bool Risiko { get; set; }
}
