namespace Alnolin.Fib4.Shared;

/// <summary>A document template of a package, with the names of its graphics.</summary>
public class GPVorlage
{
    public int ID { get; set; }
    public string Bezeichnung { get; set; } = "";
    public string Dateiname { get; set; } = "";
    public bool Optional { get; set; }
    public bool Fuellen { get; set; }
    public bool FuellenOptional { get; set; }
    public bool ExklusivDrucken { get; set; }
    public List<string> Grafiken { get; set; } = [];
}
