/*
 * Adds one contract kind's fields to VertragsDto. Unlike most sibling types, its amounts and dates
 * are not nullable, so unset amounts read zero and unset dates read DateTime.MinValue. Only its
 * strings can be null.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class VersorgungswerkDto : VertragsDto
{
    public DateTime AbDatum { get; set; }
    public decimal AnteilNachgelagertSteuer { get; set; }
    public decimal Arbeitgeberbeitrag { get; set; }
    public decimal Arbeitnehmerbeitrag { get; set; }
    public string? Art { get; set; }
    public DateTime BisDatum { get; set; }
    public decimal GrosseWitwenrente { get; set; }
    public decimal HalbeErwerbsminderungsrente { get; set; }
    public decimal Halbwaisenrente { get; set; }
    public decimal KleineWitwenrente { get; set; }
    public string? Memo { get; set; }
    public decimal Monatsrente { get; set; }
    public string? Nummer { get; set; }
    public string? POBemerkung { get; set; }
    /// <summary>
    /// Person and Versorgungswerke are decimals, the type VertragsDto uses for its references such
    /// as VNID.
    /// </summary>
    public decimal Person { get; set; }
    public decimal Versorgungswerke { get; set; }
    public decimal VolleErwerbsminderungsrente { get; set; }
    public decimal Vollwaisenrente { get; set; }
}
