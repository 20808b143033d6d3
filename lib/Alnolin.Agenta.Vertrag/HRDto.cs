/*
 * Extends VertragsDto with optional areas, amounts, counts and flags. HRID is the only
 * non-nullable field.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class HRDto : VertragsDto
{
    public int? Aussen { get; set; }
    public int? Bauartklasse { get; set; }
    public string? Bedingungswerk { get; set; }
    /// <summary>
    /// Diebstahl, Elementar and VorschaedenAnzahl are byte?, so each accepts only null or 0 to 255.
    /// </summary>
    public byte? Diebstahl { get; set; }
    public bool? DurchgehendVersichert { get; set; }
    public byte? Elementar { get; set; }
    public decimal? Fahrrad { get; set; }
    public bool? Glas { get; set; }
    public long HRID { get; set; }
    public int? Kellerflaeche { get; set; }
    public int? Kellerwohnflaeche { get; set; }
    public string? Objektart { get; set; }
    public decimal? Selbstbeteiligung { get; set; }
    public bool? StaendigBewohnt { get; set; }
    public decimal? Versicherungssumme { get; set; }
    public byte? VorschaedenAnzahl { get; set; }
    public decimal? VorschaedenHoehe { get; set; }
    /// <summary>
    /// VorKuendigung declares no members, so any non-null value stored here is unnamed.
    /// </summary>
    public VorKuendigung? VorvertragGekuendigtDurch { get; set; }
    public decimal? Wertsachen { get; set; }
    public int? Wohnflaeche { get; set; }
    public int? ZuersZone { get; set; }
}
