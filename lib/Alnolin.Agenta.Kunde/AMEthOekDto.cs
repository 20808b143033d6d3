namespace Alnolin.Agenta.Kunde;

/// <summary>Ethical and ecological investment attitude of a person.</summary>
public class AMEthOekDto
{
    public int Person { get; set; }
    public int Prio { get; set; }
    public bool Ausschliesslich { get; set; }
    public string? BranchenPro { get; set; }
    public string? BranchenKontra { get; set; }
}
