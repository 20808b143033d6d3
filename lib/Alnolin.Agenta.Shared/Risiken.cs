namespace Alnolin.Agenta.Shared;

/// <summary>
/// Risk profile of an insured person (health, occupation, hobbies). A new object counts as
/// "nothing entered": Ausbildung -1, AbgeschAusbildung Keinen, SonstGefahren Keiner.
/// </summary>
public class Risiken
{
    /// <summary>"Kein" and "Keine" name the same value; Keine is stored as NULL and read back as 0.</summary>
    public enum Schulabschluss
    {
        Kein = 0,
        Keine = Kein,
    }

    /// <summary>5 is what a NULL column is read as.</summary>
    public enum AbgeschlosseneAusbildung
    {
        Keinen = 5,
    }

    /// <summary>1 is what a NULL column is read as.</summary>
    public enum SonstigeGefahren
    {
        Keiner = 1,
    }

    /// <summary>-1 is the empty value.</summary>
    public enum Ausbildungsart
    {
    }

    public decimal Id { get; set; }
    public AbgeschlosseneAusbildung AbgeschAusbildung { get; set; } = AbgeschlosseneAusbildung.Keinen;
    public bool? Aufsichtfuehrend { get; set; }
    public Ausbildungsart Ausbildung { get; set; } = (Ausbildungsart)(-1);
    public int BeruflicheGefahren { get; set; }
    public DateTime Erfassungsdatum { get; set; }
    public string? ErlernterBeruf { get; set; }
    public bool Fragen { get; set; }
    public decimal? Gewicht { get; set; }
    public bool? GGF { get; set; }
    public decimal? Groesse { get; set; }
    public int? Hobby { get; set; }
    public bool? Kirche { get; set; }
    public string? Konfession { get; set; }
    public bool? LeitendTaetig { get; set; }
    public bool Motorradfahrer { get; set; }
    public bool Raucher { get; set; }
    public Schulabschluss Abschluss { get; set; }
    public SonstigeGefahren SonstGefahren { get; set; } = SonstigeGefahren.Keiner;

    /// <summary>A sample profile for the Fake services.</summary>
    public static Risiken Fake => new()
    {
        Id = 1,
        Erfassungsdatum = new DateTime(2024, 1, 15),
        ErlernterBeruf = "Industriekaufmann",
        Fragen = true,
        Gewicht = 82,
        Groesse = 1.80m,
        Hobby = 1,
        Kirche = false,
        Raucher = false,
    };
}
