using System.ComponentModel.DataAnnotations;
using Alnolin.Agenta.Shared;

namespace Alnolin.DBSpecial.Domain;

/// <summary>Checks the address of a customer before it is saved.</summary>
public static class KundenAdresspruefung
{
    /// <summary>One result per fault; none when the address may be saved. An empty address is allowed.</summary>
    public static IEnumerable<ValidationResult> Pruefen(Adresse? adresse)
    {
        if (adresse is null)
            yield break;
        if (!string.IsNullOrWhiteSpace(adresse.Postleitzahl) &&
            (adresse.Landeskennzeichen is null or "" or "D") &&
            !(adresse.Postleitzahl.Length == 5 && adresse.Postleitzahl.All(char.IsAsciiDigit)))
            yield return new ValidationResult("Die Postleitzahl muss aus fünf Ziffern bestehen.", ["Adresse.Postleitzahl"]);
        if (!string.IsNullOrWhiteSpace(adresse.Hausnummer) && string.IsNullOrWhiteSpace(adresse.Strasse))
            yield return new ValidationResult("Zur Hausnummer fehlt die Straße.", ["Adresse.Strasse"]);
    }
}
