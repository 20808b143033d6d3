namespace Alnolin.Agenta.Shared;

/// <summary>A contact person at a company; ID 0 is a new one.</summary>
public class AnsprechpartnerDto
{
    public decimal ID { get; set; }
    public string Name { get; set; } = "";
    public string? Funktion { get; set; }
    public string? Telefon { get; set; }
    public string? Fax { get; set; }
    public string? EMail { get; set; }
}
