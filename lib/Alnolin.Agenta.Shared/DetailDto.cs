namespace Alnolin.Agenta.Shared;

/// <summary>Base of a detail row of a master record; ID 0 is a new row.</summary>
public class DetailDto
{
    public decimal ID { get; set; }
}
