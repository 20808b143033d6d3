namespace Alnolin.Fib4.Shared;

/// <summary>A span of time from von to bis; with bisInklusive the whole day of bis still belongs to it.</summary>
public class Zeitraum(DateTime von, DateTime bis, bool bisInklusive)
{
    public bool Contains(DateTime zeitpunkt)
        => zeitpunkt >= von && (bisInklusive ? zeitpunkt.Date <= bis.Date : zeitpunkt < bis);
}
