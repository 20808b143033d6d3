namespace Alnolin.Agenta.Lookup;

/// <summary>
/// Declares a class with no members at all.
/// </summary>
public class ServiceauftragAenderung
{
}
