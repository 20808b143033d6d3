namespace Alnolin.Agenta.Kunde;

/// <summary>
/// Marital status; Unbekannt is 0, so an unset field reads as Unbekannt.
/// </summary>
public enum Familienstaende
{
    Unbekannt = 0,
    Ledig = 1,
    Verheiratet = 2,
    Geschieden = 3,
    Verwitwet = 4,
    Lebenspartnerschaft = 5,
}
