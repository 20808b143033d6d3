/*
 * Holds one person of a customer: identity and birth data, role, family status, bank accounts and
 * contact entries, and optional blocks for income, expenses, tax, risks, provision goals, wishes
 * and investment attitudes. The optional blocks stay null until set, while both lists and the goal
 * dictionary start empty.
 */
using Alnolin.Agenta.Shared;
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.Kunde;

/// <summary>A person of a customer with its planning details.</summary>
public class PersonenDto
{
    public decimal Id { get; set; }
    public Personenarten Art { get; set; }
    public string? Name { get; set; }
    public string? Vorname { get; set; }
    public string? Titel { get; set; }
    public string? Geburtsname { get; set; }
    public string? Geburtsort { get; set; }
    public DateTime Geburtsdatum { get; set; }
    /// <summary>
    /// Defaults to Maennlich, not Unbekannt, so an unset sex reads as male.
    /// </summary>
    public Geschlecht Geschlecht { get; set; } = Geschlecht.Maennlich;
    public int Anredepronomen { get; set; }
    public Familienstaende Familienstand { get; set; }
    public Gueterstaende Gueterstand { get; set; }
    public DateTime? Sterbedatum { get; set; }
    public string? Sozialversicherungsnummer { get; set; }
    public Risiken? Risiken { get; set; }
    public List<BankDto> Konten { get; set; } = [];
    public List<Kommunikation> Kommunikation { get; set; } = [];
    public Einnahmen? Einnahmen { get; set; }
    public Ausgaben? Ausgaben { get; set; }
    public Steuern? Steuern { get; set; }
    public VersorgungszieleDto? Versorgungsziele { get; set; }
    public WuenscheDto? Wuensche { get; set; }
    public AMEthOekDto? EthOeko { get; set; }
    public AMImmoDto? AMImmo { get; set; }
    public AMVermoegenDto? AMVermoegen { get; set; }
    public AMRuhestandDto? AMRuhestand { get; set; }
    /// <summary>
    /// Keyed by goal kind, so a person holds at most one goal per ZielArt.
    /// </summary>
    public Dictionary<VermoegensZiel.ZielArt, VermoegensZiel> Vermoegensziele { get; set; } = [];
}
