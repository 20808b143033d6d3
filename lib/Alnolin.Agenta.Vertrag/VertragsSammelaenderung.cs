/*
 * Describes one change applied to several contracts at once: the chosen contract IDs and the new
 * values to set. Validate treats a null or blank field as no change, and throws when no contract
 * is chosen or no field would change anything.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class VertragsSammelaenderung
{
    public decimal? AV1 { get; set; }
    public DateTime? Endedatum { get; set; }
    public decimal? Mandant { get; set; }
    public string? Produktnummer { get; set; }
    public string? Status { get; set; }
    public List<decimal> VertragsIDs { get; set; } = [];
    public DateTime? Wiedervorlage { get; set; }
    /// <summary>
    /// Counts as a change on its own, so a request that only sets this flag passes Validate even
    /// when Wiedervorlage is null.
    /// </summary>
    public bool WiedervorlageLoeschen { get; set; }
    public string? Zahlweise { get; set; }
    /// <summary>Throws ArgumentException when no contract is chosen or nothing would change.</summary>
    public void Validate()
    {
        // Checks for null as well as empty, because a caller can replace the list's empty default
        // with null.
        if (VertragsIDs == null || VertragsIDs.Count == 0)
            throw new ArgumentException("Bitte mindestens einen Vertrag auswählen.");
        // Blank or whitespace text counts as no change. A Status of spaces with everything else
        // unset still throws.
        if (string.IsNullOrWhiteSpace(Status) && !AV1.HasValue && !Mandant.HasValue && string.IsNullOrWhiteSpace(Produktnummer)
            && string.IsNullOrWhiteSpace(Zahlweise) && !Endedatum.HasValue && !Wiedervorlage.HasValue && !WiedervorlageLoeschen)
            throw new ArgumentException("Bitte mindestens eine Änderung angeben.");
    }
}
