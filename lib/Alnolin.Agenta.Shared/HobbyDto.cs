namespace Alnolin.Agenta.Shared;

/// <summary>An entry of the hobby list; Id 0 is a new one.</summary>
public class HobbyDto
{
    public decimal Id { get; set; }
    public string Bezeichnung { get; set; } = "";
}
