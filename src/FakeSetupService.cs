/*
 * Stands in for the database-backed setup service with fixed in-memory values: each Get method
 * builds a new list literal of sample entries, and each Update method hands back the list it
 * received, unchanged and unsaved, so a later Get still returns the fixed samples.
 */
using Alnolin.Agenta.Shared;

#pragma warning disable S2136

namespace Alnolin.Agenta.DB;

public class FakeSetupService : ISetupService
{
    public List<string> GetBetriebsarten() => ["Schlachterei", "Rechtsanwaltskanzlei"];

    /// <summary>
    /// No sample hobbies exist, so callers receive an empty list.
    /// </summary>
    public List<HobbyDto> GetHobbys() => [];

    public List<string> GetKundenstatus() => ["A", "B", "C"];

    public List<string> GetMitarbeiterstatus() => ["Aktiv", "Passiv"];

    public List<string> GetRabattvereine() =>
        ["Verein deutscher Ausländer", "Verein ausländischer Deutscher"];

    public List<string> GetZusaetze() => ["Betreuerkonto", "Briefwahlberechtigung"];

    public List<string> GetBeruflicheGefahren() => ["Umgang mit Sprengstoffen", "Soldat"];

    public List<string> GetFehlzeitenArten() => ["Urlaub", "Krankheit"];

    public List<string> GetRechtsformen() => ["GmbH", "OHG"];

    /// <summary>
    /// Returns the caller's own list instance, not a re-read table as SetupService does.
    /// </summary>
    public List<string> UpdateBetriebsarten(List<string> neu) => neu;

    public List<HobbyDto> UpdateHobbys(List<HobbyDto> hobbys) => hobbys;

    public List<string> UpdateZusaetze(List<string> neu) => neu;

    public List<string> UpdateKundenstatus(List<string> neu) => neu;

    public List<string> UpdateMitarbeiterstatus(List<string> neu) => neu;

    public List<string> UpdateRabattvereine(List<string> rabattvereine) => rabattvereine;

    public List<string> UpdateBeruflicheGefahren(List<string> neu) => neu;

    public List<string> UpdateFehlzeitenArten(List<string> neu) => neu;

    public List<string> UpdateRechtsformen(List<string> rechtsformen) => rechtsformen;
}
