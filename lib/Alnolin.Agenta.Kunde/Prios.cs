namespace Alnolin.Agenta.Kunde;

/// <summary>
/// Investment priority; Keine at 0 is what an unset field holds.
/// </summary>
public enum Prios
{
    Keine = 0,
    Sicherheit = 1,
    Rendite = 2,
    Verfuegbarkeit = 3,
}
