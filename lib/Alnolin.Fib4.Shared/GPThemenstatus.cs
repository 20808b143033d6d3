namespace Alnolin.Fib4.Shared;

/// <summary>How far a topic was covered in a consultation.</summary>
public enum GPThemenstatus
{
    Frei,
    Ausgewaehlt,
    Analysiert
}
