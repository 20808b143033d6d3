namespace Alnolin.Agenta.Kunde;

/// <summary>One provision goal: the monthly need and rate, and the extras some goals carry.</summary>
public class Versorgungsziel
{
    public decimal BedarfMtl { get; set; }
    public decimal RateMtl { get; set; }
    /// <summary>One-off need (accident, survivors).</summary>
    public decimal BedarfEinmalig { get; set; }
    /// <summary>Care: computed from the average.</summary>
    public bool Durchschnitt { get; set; }
    /// <summary>Retirement: year, lump sum and inflation.</summary>
    public int Jahr { get; set; }
    public decimal Einmalzahlung { get; set; }
    public decimal Inflation { get; set; }
}
