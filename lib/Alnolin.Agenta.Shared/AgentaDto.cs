namespace Alnolin.Agenta.Shared;

/// <summary>Base of the DTOs that the data services load and save.</summary>
public class AgentaDto
{
}
