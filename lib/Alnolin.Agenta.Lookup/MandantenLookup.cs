namespace Alnolin.Agenta.Lookup;

/// <summary>
/// Has no data members; Fake only builds a new empty object.
/// </summary>
public class MandantenLookup
{
    public static MandantenLookup Fake => new();
}
