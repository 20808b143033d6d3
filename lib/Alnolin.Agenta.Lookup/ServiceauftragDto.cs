namespace Alnolin.Agenta.Lookup;

/// <summary>
/// Declares an empty class without fields or methods.
/// </summary>
public class ServiceauftragDto
{
}
