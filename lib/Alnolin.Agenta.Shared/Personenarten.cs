namespace Alnolin.Agenta.Shared;

/// <summary>The role of a person in a customer.</summary>
public enum Personenarten : short
{
    Kunde = 1,
    Partner = 2,
    Kind = 3,
    Sonstige = 4,
}
