namespace Alnolin.Fib4.Shared;

/// <summary>A wish of the customer of one kind (ArtID, Typ); Prioritaet 0..6.</summary>
public class GPWunsch
{
    public decimal ArtID { get; set; }
    public int Typ { get; set; }
    public string Name { get; set; } = "";
    public string Beschreibung { get; set; } = "";
    public int Prioritaet { get; set; }
}
