namespace Alnolin.Agenta.Kunde;

/// <summary>Rules of the customer planning.</summary>
public static class KundenPlanung
{
    /// <summary>True as soon as any wish was entered.</summary>
    public static bool WuenscheErfasst(WuenscheDto w) =>
        w.PrioImmo != 0 || w.PrioAuszahlung != 0 || w.PrioNachfolge != 0 || w.PrioAusbildung != 0 || w.PrioSelbstaendigkeit != 0 ||
        w.Kosten != 0 || w.KostenJahr != 0 || !string.IsNullOrWhiteSpace(w.SonstArt) || w.SonstKapital != 0 || w.SonstJahr != 0;
}
