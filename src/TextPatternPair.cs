namespace Alnolin.Agenta.DB;

/// <summary>A text and the pattern whose matches in it are replaced (VertragsService's date phrases).</summary>
public struct TextPatternPair
{
    public string text;
    public string pat;
}
