/*
 * Enum whose members take character codes as values, with UNDEFINED as the zero default.
 */
namespace Alnolin.Agenta.Shared;

public enum Zahlweisen
{
    UNDEFINED = 0,
    /// <summary>
    /// A char literal is stored as its character code, so casting the char 'M' to Zahlweisen yields
    /// Monatlich.
    /// </summary>
    Monatlich = 'M',
    Jaehrlich = 'J',
    Unterjaehrlich = 'U',
    Einmalbeitrag = 'E',
    Vierteljahrlich = 'V',
    Halbjaehrlich = 'H',
    Quartal = 'Q',
    Taeglich = 'T',
    Woechentlich = 'W',
    Unbekannt = 'X',
}
