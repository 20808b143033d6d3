/*
 * Declares paired lookup operations: nine getters each return a list, strings for most and
 * HobbyDto for hobbies, and for each getter an update method takes a list of the same element type
 * and returns one.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB
{
    public interface ISetupService
    {
        List<HobbyDto> GetHobbys();
        List<string> GetKundenstatus();
        List<string> GetZusaetze();
        List<string> GetMitarbeiterstatus();
        List<string> GetRabattvereine();
        List<string> GetBetriebsarten();
        List<string> GetBeruflicheGefahren();
        List<string> GetFehlzeitenArten();
        List<string> GetRechtsformen();      

        List<string> UpdateKundenstatus(List<string> neu);
        List<string> UpdateRabattvereine(List<string> neu);
        List<string> UpdateZusaetze(List<string> neu);
        List<string> UpdateMitarbeiterstatus(List<string> neu);
        /// <summary>
        /// Hobbies are the one pair that works on HobbyDto entries rather than plain strings,
        /// matching GetHobbys.
        /// </summary>
        List<HobbyDto> UpdateHobbys(List<HobbyDto> hobbys);
        List<string> UpdateBetriebsarten(List<string> neu);
        List<string> UpdateBeruflicheGefahren(List<string> neu);
        List<string> UpdateFehlzeitenArten(List<string> neu);
        List<string> UpdateRechtsformen(List<string> Rechtsformen);
    }
}
