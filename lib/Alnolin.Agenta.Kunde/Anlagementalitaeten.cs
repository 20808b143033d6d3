namespace Alnolin.Agenta.Kunde;

/// <summary>
/// Investment mentality levels, from Keine at 0 up to Spekulativ at 4.
/// </summary>
public enum Anlagementalitaeten
{
    Keine = 0,
    Konservativ = 1,
    Ausgewogen = 2,
    Wachstum = 3,
    Spekulativ = 4,
}
