namespace Alnolin.Shared;

/// <summary>A row of a client's percentage table; Id 0 is a new one, 0 in Mitarbeiter, Produkt and Stufe means none.</summary>
public class ProzenteDto
{
    public decimal Id { get; set; }
    public decimal Mitarbeiter { get; set; }
    /// <summary>The number of the employee.</summary>
    public string Nummer { get; set; } = "";
    public decimal Produkt { get; set; }
    public decimal Stufe { get; set; }
    public string Sparte { get; set; } = "";
    public string Spartengruppe { get; set; } = "";
    public string Provisionsart { get; set; } = "";
    public decimal Prozente { get; set; }
    public decimal SPProzente { get; set; }
    public decimal Stornofaktor { get; set; }
    public DateTime GueltigAb { get; set; }
    public DateTime GueltigBis { get; set; }
    public bool Pauschal { get; set; }
    public string PauschFormel { get; set; } = "";
}
