namespace Alnolin.DMS.Shared;

/// <summary>A stored document of a person with its type.</summary>
public class TypedDoc
{
    public Guid Kennzeichen { get; set; }
    public Dokumenttyp Typ { get; set; }
    public string? Bezeichnung { get; set; }
    public string? Beschreibung { get; set; }
    public decimal DetailID { get; set; }
    public DateTime Erstellt { get; set; }
}
