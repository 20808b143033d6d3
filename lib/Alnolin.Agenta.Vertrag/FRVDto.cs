/*
 * Extends FrvRvDto, so it inherits that class's fields, nested enums and support classes. It adds
 * fund lists, annuity settings and two empty enums of its own.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class FRVDto : FrvRvDto
{
    /// <summary>
    /// Declares no members, so any non-null Anlagekonzept value is unnamed. Rentenbezugsmodelle
    /// below is the same.
    /// </summary>
    public enum Anlagekonzepte
    {
    }

    public enum Rentenbezugsmodelle
    {
    }

    public decimal? AblaufLst { get; set; }
    public Anlagekonzepte? Anlagekonzept { get; set; }
    public decimal BeginnZahlung { get; set; }
    public decimal? BeguenstigtLeben { get; set; }
    /// <summary>
    /// Non-nullable, so a new instance reports Foerderungsarten.BAV, the member with value 0, until
    /// it is assigned.
    /// </summary>
    public FrvRvDto.Foerderungsarten Foerderungsart { get; set; }
    /// <summary>
    /// Starts empty and holds FLVZusaetze entries, as does Wertsicherungsfonds.
    /// </summary>
    public List<FLVZusaetze> FreieFonds { get; set; } = [];
    public decimal? GarRente { get; set; }
    public decimal? GesRente { get; set; }
    public long LVID { get; set; }
    public decimal? Rendite { get; set; }
    /// <summary>
    /// Rentendynamiken has no members, so this non-nullable field defaults to an unnamed 0.
    /// </summary>
    public FrvRvDto.Rentendynamiken RentenDynamik { get; set; }
    public Rentenbezugsmodelle? Rentenbezugsmodell { get; set; }
    public int? Rentengarantiezeit { get; set; }
    public int? Rentensteigerung { get; set; }
    public decimal? RueckKauf { get; set; }
    /// <summary>
    /// Null until set. Because these enums declare no members, any value stored here is unnamed.
    /// </summary>
    public FrvRvDto.LeistungenSparphase? TodAnsparphase { get; set; }
    public FrvRvDto.LeistungenRente? TodRentenbezug { get; set; }
    public Risiken? VPRisiken { get; set; }
    public decimal? VersSumme { get; set; }
    public string? Verwendungszweck { get; set; }
    public List<FLVZusaetze> Wertsicherungsfonds { get; set; } = [];
    public decimal? Witwenrente { get; set; }
}
