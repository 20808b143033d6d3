/*
 * Extends VertragsDto with text codes, amounts and a non-nullable id, the same set MODto declares.
 * The one difference is SFSondereinstufung, which here is a plain bool.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class KFZDto : VertragsDto
{
    public string? Fahrzeugidentnummer { get; set; }
    public string? HPDeckung { get; set; }
    public string? HPSF { get; set; }
    public string? HSN { get; set; }
    public long KFZID { get; set; }
    public string? KaskoSF { get; set; }
    public string? Kaskoart { get; set; }
    public string? Kennz { get; set; }
    public string? Kennzeichenart { get; set; }
    /// <summary>
    /// Reads false until set, so "not set" and "false" cannot be told apart. MODto keeps this as
    /// bool?.
    /// </summary>
    public bool SFSondereinstufung { get; set; }
    public decimal? TKSB { get; set; }
    public string? TSN { get; set; }
    public string? Typ { get; set; }
    public decimal? VKSB { get; set; }
}
