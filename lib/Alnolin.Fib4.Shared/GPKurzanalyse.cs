namespace Alnolin.Fib4.Shared;

/// <summary>The short analysis of a household: wishes, persons with their goals, and the money figures.</summary>
public class GPKurzanalyse
{
    public List<GPWunsch> Wuensche { get; set; } = [];
    public List<GPVersorgungPerson> Personen { get; set; } = [];
    public List<GPBetrag> Haushaltseinnahmen { get; set; } = [];
    public List<GPBetrag> Ausgaben { get; set; } = [];
    public List<GPBetrag> Vermoegen { get; set; } = [];
    public List<GPBetrag> Verbindlichkeiten { get; set; } = [];
    public decimal Einnahmensumme { get; set; }
    public decimal Ausgabensumme { get; set; }
    public decimal Liquiditaet { get; set; }
    public decimal Nettovermoegen { get; set; }
}
