namespace Alnolin.Agenta.Lookup;

/// <summary>
/// Has no data members; each read of Fake yields a new empty instance.
/// </summary>
public class Rabattverein
{
    public static Rabattverein Fake => new();
}
