/*
 * Extends VertragsDto with figures that are all non-nullable decimals apart from four strings.
 * Each decimal reads 0 until assigned, so a missing figure cannot be told from a real zero.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class BeamtenversorgungDto : VertragsDto
{
    public decimal Altersgrenze { get; set; }
    public decimal Besoldungsalter { get; set; }
    public decimal Besoldungsgruppe { get; set; }
    public string? Besoldungsordnung { get; set; }
    public decimal Bezugsanspruch { get; set; }
    public decimal Dienstaltersstufe { get; set; }
    public decimal Familienzuschlag { get; set; }
    /// <summary>
    /// Each Jahre field has a counterpart ending in Soll. Nothing in this class keeps a pair
    /// consistent.
    /// </summary>
    public decimal JahreTeilzeit { get; set; }
    public decimal JahreTeilzeitSatz { get; set; }
    public decimal JahreTeilzeitSatzSoll { get; set; }
    public decimal JahreTeilzeitSoll { get; set; }
    public decimal JahreVollzeit { get; set; }
    public decimal JahreVollzeitSoll { get; set; }
    public string? Laufbahn { get; set; }
    public decimal NichtRuheZulagen { get; set; }
    public string? POBemerkung { get; set; }
    public decimal Person { get; set; }
    public decimal RuhegehaltMonatlich { get; set; }
    public decimal RuhegehaltMonatlichSoll { get; set; }
    public decimal RuhegehaltsZulage { get; set; }
    public decimal Ueberleitungszulage { get; set; }
}
