namespace Alnolin.Agenta.Shared;

/// <summary>Sex of a person; each value is the letter stored for it.</summary>
public enum Geschlecht
{
    Maennlich = 'M',
    Weiblich = 'W',
    Divers = 'G',
    Unbekannt = 'U',
}
