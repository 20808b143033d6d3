namespace Alnolin.Agenta.Lookup;

/// <summary>A career plan step of a client, for selection lists.</summary>
public class KarriereplanLookup
{
    public decimal ID { get; set; }
    public decimal Mandant { get; set; }
    public int Stufe { get; set; }
    public string? Bezeichnung { get; set; }
}
