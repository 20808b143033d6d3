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
    /// <summary>The monthly incomes: the persons' net incomes, child benefit and maintenance, and the household's other incomes.</summary>
    public decimal Einnahmensumme => Personen.Sum(p => p.Nettoeinkommen + p.Kindergeld + p.Unterhalt) + Haushaltseinnahmen.Sum(b => b.Wert);
    public decimal Ausgabensumme => Ausgaben.Sum(b => b.Wert);
    public decimal Liquiditaet => Einnahmensumme - Ausgabensumme;
    public decimal Nettovermoegen => Vermoegen.Sum(b => b.Wert) - Verbindlichkeiten.Sum(b => b.Wert);
}
