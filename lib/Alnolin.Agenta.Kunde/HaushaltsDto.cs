using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Kunde;

/// <summary>A household customer with the persons living in it.</summary>
public class HaushaltsDto : KundenDto
{
    /// <summary>The persons of the household.</summary>
    public List<PersonenDto> Bewohner => Personen;

    public static HaushaltsDto Fake() => new()
    {
        Id = 2,
        Nummer = "2",
        Status = "Kunde",
        Adresse = new() { Strasse = "Gartenweg", Hausnummer = "5", Postleitzahl = "80331", Ort = "München", Landeskennzeichen = "D" },
        Personen =
        [
            new PersonenDto { Id = 3, Art = Personenarten.Kunde, Vorname = "Erika", Name = "Mustermann", Geburtsdatum = new DateTime(1980, 5, 1), Geschlecht = Geschlecht.Weiblich },
        ],
    };
}
