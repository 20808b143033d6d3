namespace Alnolin.DBSpecial.Helper;

/// <summary>Rights on an entity; the names of one right share its value.</summary>
[Flags]
public enum Berechtigungen
{
    None = 0,
    Lesen = 1,
    LesenRecht = Lesen,
    Einsehen = Lesen,
    Sehen = Lesen,
    Anzeigen = Lesen,
    Schreiben = 2,
    Aendern = Schreiben,
}
