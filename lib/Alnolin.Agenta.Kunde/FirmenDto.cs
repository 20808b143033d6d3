/*
 * Extends KundenDto with the details of a company customer: name, legal form, branch, activity,
 * staff counts, pension data and a sample instance. Its Person hides the base KeyValuePair with a
 * plain decimal, so code holding the object through a KundenDto reference reads the base pair and
 * not this value. BAV is nullable and stays null unless set.
 */
namespace Alnolin.Agenta.Kunde;

/// <summary>A company customer with its company details.</summary>
public class FirmenDto : KundenDto
{
    /// <summary>
    /// Values start at 1, so a Branche left unset holds 0, which matches no named member.
    /// </summary>
    public enum Gewerbebilanztypen
    {
        Handel = 1,
        Handwerk = 2,
        Dienstleistung = 3,
        Industrie = 4,
        FreieBerufe = 5,
        Landwirtschaft = 6,
    }

    public string? Name { get; set; }
    /// <summary>The company's own (legal) person.</summary>
    public new decimal Person { get; set; }
    public decimal? Rechtsform { get; set; }
    public Gewerbebilanztypen Branche { get; set; }
    public string? Ansprechpartner { get; set; }
    public string? Taetigkeit { get; set; }
    public bool Tarifgebunden { get; set; }
    public string? Tarifvertrag { get; set; }
    public int AnzahlFreelancer { get; set; }
    public int AnzahlMitarbeiter { get; set; }
    public bool BAvImUnternehmen { get; set; }
    public string? Dienstleistung { get; set; }
    public bool VermLeistungen { get; set; }
    public string? Absatzschwerpunkt { get; set; }
    /// <summary>Company pension details in the older form.</summary>
    public BAvDto? BAV { get; set; }

    /// <summary>
    /// The sample sets neither Person, Rechtsform nor BAV, and builds a new instance on every read.
    /// </summary>
    public static FirmenDto Fake => new()
    {
        Id = 1,
        Nummer = "1",
        Name = "Muster GmbH",
        Status = "Kunde",
        Adresse = new() { Strasse = "Hauptstraße", Hausnummer = "1", Postleitzahl = "10115", Ort = "Berlin", Landeskennzeichen = "D" },
        Branche = Gewerbebilanztypen.Handel,
        Taetigkeit = "Großhandel",
        AnzahlMitarbeiter = 12,
    };
}
