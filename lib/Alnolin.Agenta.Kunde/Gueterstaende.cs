namespace Alnolin.Agenta.Kunde;

/// <summary>
/// Matrimonial property regime; Unbekannt at 0 is what an unset field holds.
/// </summary>
public enum Gueterstaende
{
    Unbekannt = 0,
    Zugewinngemeinschaft = 1,
    Guetertrennung = 2,
    Guetergemeinschaft = 3,
}
