namespace Alnolin.Agenta.Lookup;

/// <summary>
/// Has no data members; Fake returns a new empty instance.
/// </summary>
public class LandeskennzeichenDto
{
    public static LandeskennzeichenDto Fake => new();
}
