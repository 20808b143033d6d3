/*
 * Extends VertragsDto with optional counts, sizes, amounts and texts. GLID is the only
 * non-nullable field.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class GLDto : VertragsDto
{
    public long GLID { get; set; }
    public int? Kochfelder { get; set; }
    public string? Terrarien { get; set; }
    public decimal? Versicherungssumme { get; set; }
    public int? VolAqua { get; set; }
    public string? VorschaedenArt { get; set; }
    public decimal? VorschaedenHoehe { get; set; }
    /// <summary>
    /// VorKuendigung declares no members, so any non-null value stored here is unnamed.
    /// </summary>
    public VorKuendigung? VorvertragGekuendigtDurch { get; set; }
    public int? WohnFlaeche { get; set; }
    public string? WohnTyp { get; set; }
}
