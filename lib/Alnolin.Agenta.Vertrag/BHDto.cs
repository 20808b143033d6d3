/*
 * Extends VertragsDto with headcounts, flags and amounts. Nearly every field is nullable, so a
 * value that was never set stays distinct from zero or false.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class BHDto : VertragsDto
{
    public int? AnzAushilfen { get; set; }
    public int? AnzAzubis { get; set; }
    public int? AnzTeilzeitMitarbeiter { get; set; }
    public int? AnzVollzeitMitarbeiter { get; set; }
    /// <summary>
    /// Non-nullable, so a new instance carries 0 until an id is assigned.
    /// </summary>
    public int BHID { get; set; }
    public string? Bedingungswerk { get; set; }
    public int? BesondereEinschluesse { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add entries without first checking for null.
    /// </summary>
    public List<int> Betriebsarten { get; set; } = [];
    public bool? ErweiterteProduktionshaftpflicht { get; set; }
    public bool? Gewaesserschadenhaftpflicht { get; set; }
    public bool? Hundehaftpflicht { get; set; }
    /// <summary>
    /// Jahresumsatz, LohnGehaltssumme and the other decimal? amounts are null when unknown, not 0.
    /// </summary>
    public decimal? Jahresumsatz { get; set; }
    public decimal? LohnGehaltssumme { get; set; }
    public int? Maximierung { get; set; }
    public decimal? Personenschaeden { get; set; }
    public bool? Pferdehaftpflicht { get; set; }
    public bool? Privathaftpflicht { get; set; }
    public decimal? Sachschaeden { get; set; }
    public decimal? Selbstbehalt { get; set; }
    public decimal? Taetigkeitsschaeden { get; set; }
    public bool? Tierhaftpflicht { get; set; }
    public bool? UpdateGarantie { get; set; }
    public decimal? Vermoegensschaeden { get; set; }
    public decimal? Versicherungssumme { get; set; }
}
