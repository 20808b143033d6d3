namespace Alnolin.Fib4.Shared;

/// <summary>One provision goal (Art: ktg, bu, uv, hb, rs, pf): target, current cover, gap and rate.</summary>
public class GPVersorgungsziel
{
    public string Art { get; set; } = "";
    public string Name { get; set; } = "";
    public string Einheit { get; set; } = "";
    public decimal Soll { get; set; }
    public decimal Ist { get; set; }
    public decimal Luecke => Math.Max(0, Soll - Ist);
    public decimal Beitrag { get; set; }
    public int Prioritaet { get; set; }
    public bool Spezialanalyse { get; set; }
    public string Hinweis { get; set; } = "";
    public bool Mentalitaet { get; set; }
}
