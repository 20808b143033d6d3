/*
 * Holds the data shared by household and company customers: identity, address, care details,
 * rights, main person, persons, discount-club memberships and a group of cooperation document
 * fields. HaushaltsDto and FirmenDto derive from it; HaushaltsDto exposes Personen again as
 * Bewohner, and FirmenDto hides Person with its own decimal. The address and both lists start
 * non-null, so a fresh object can be filled without null checks.
 */
using Alnolin.Agenta.Shared;
using Alnolin.DBSpecial.Helper;
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.Kunde;

/// <summary>A customer: a household or a company, with its persons.</summary>
public class KundenDto : AgentaDto
{
    public decimal Id { get; set; }
    public string? Nummer { get; set; }
    /// <summary>
    /// Starts as a new Adresse whose five fields are empty strings.
    /// </summary>
    public Adresse Adresse { get; set; } = new();
    public string? Bemerkung { get; set; }
    public string? Kundenbetreuer { get; set; }
    public bool Alleinauftrag { get; set; }
    public string? Herkunft { get; set; }
    public string? Kennzeichen { get; set; }
    public bool SGIgnorieren { get; set; }
    public string? Status { get; set; }
    /// <summary>The employee who created the customer.</summary>
    public decimal? KBID { get; set; }
    public Berechtigungen Berechtigung { get; set; }
    /// <summary>True while a trust-center refusal is in force.</summary>
    public bool KundenhinweisAbgefehlt { get; set; }
    /// <summary>The customer's main person: id and name.</summary>
    public KeyValuePair<decimal, string> Person { get; set; }
    /// <summary>
    /// HaushaltsDto.Bewohner returns this same list, so a change made through either is seen by
    /// both.
    /// </summary>
    public List<PersonenDto> Personen { get; set; } = [];
    public List<Fib4RabattvereinMitgliedschaft> Rabattvereinsmitgliedschaften { get; set; } = [];

    /// <summary>
    /// The Zusammenarbeit_ fields are one group of nullable strings, one per cooperation document
    /// named in the suffix.
    /// </summary>
    public string? Zusammenarbeit_DachvertragSachversicherung { get; set; }
    public string? Zusammenarbeit_DachvertragLebensversicherung { get; set; }
    public string? Zusammenarbeit_DachvertragKrankenversicherung { get; set; }
    public string? Zusammenarbeit_Fondsvollmacht { get; set; }
    public string? Zusammenarbeit_Bausparvollmacht { get; set; }
    public string? Zusammenarbeit_RahmenvollmachtFinanzierung { get; set; }
    public string? Zusammenarbeit_Beratungsprotokoll { get; set; }
    public string? Zusammenarbeit_Datenschutz { get; set; }
    public string? Zusammenarbeit_VerbraucherinformationGrundbesitz { get; set; }
    public string? Zusammenarbeit_VerbraucherinformationFondsnachranging { get; set; }
    public string? Zusammenarbeit_Maklervertrag { get; set; }
    public string? Zusammenarbeit_VermittlervertragKrankenZahnKostEH { get; set; }
    public string? Zusammenarbeit_VerbraucherinformationKFZ { get; set; }
    public string? Zusammenarbeit_Widerrufsbelehrung { get; set; }
    public string? Zusammenarbeit_Ablehnungsbescheinigung { get; set; }
    public string? Zusammenarbeit_BeratungsprotokollBav { get; set; }
    public string? Zusammenarbeit_VerbraucherinformationBav { get; set; }
}
