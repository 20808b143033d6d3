/*
 * Contract for reference lists, person lookups, setup data and service orders. Most members return
 * tasks of dictionaries or lists. GetEigeneMandanten is the only synchronous member.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Alnolin.Fib4.Shared;

using Alnolin.Agenta.Lookup;
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB;

public interface ILookupService
{
    Task<Dictionary<decimal, string>> GetHobbys();
    Task<Dictionary<decimal, string>> GetBeruflicheGefahren();
    Task<List<Rabattverein>> GetRabattvereine();
    Task<Dictionary<decimal, string>> GetKarrierestufen();
    Task<List<KarriereplanLookup>> GetKarriereplaene();
    Task<List<string>> GetZusaetze();
    Task<Dictionary<decimal, string>> GetFehlzeitenArten();
    Task<List<MitarbeiterLookupDto>> GetMitarbeiterListe();
    Task<Dictionary<decimal, string>> GetBerufsstatus();
    Task<List<MandantenLookup>> GetMandantenListe();

    /// <summary>
    /// TDto appears in no parameter, so callers must name it explicitly, as in
    /// GetServiceauftraege&lt;X&gt;(id).
    /// </summary>
    Task<List<ServiceauftragDto>> GetServiceauftraege<TDto>(decimal id);
    /// <summary>
    /// Overloaded by argument type: a search string here, a list of decimal ids in the second
    /// GetPersonen.
    /// </summary>
    Task<IEnumerable<PersonenLookupDto>> GetPersonen(string searchText);
    Task<IEnumerable<PersonenLookupDto>> GetVNs(string searchText);
    Task<PersonenLookupDto> GetVN(decimal id);
    Task<List<LandeskennzeichenDto>> GetLandeskennzeichen();
    Task<List<string>> GetKommunikationsarten();

    /// <summary>
    /// Takes a map of names to dates and returns values typed only as object, so callers must cast
    /// each entry.
    /// </summary>
    Task<Dictionary<string, object>> GetSetupData(Dictionary<string, System.DateTime> Datenstaende);
    List<decimal> GetEigeneMandanten(decimal MandantenId);
    Task<List<PersonenLookupDto>> GetPersonen(List<decimal> pIDs);

    Task<List<ServiceauftragDto>> GetServiceauftraege(AgentaDto dto);
    /// <summary>
    /// With MAID defaulting to null, a call with no arguments binds to this overload.
    /// </summary>
    Task<List<ServiceauftragDto>> GetServiceauftraege(decimal? MAID = null);
    Task<bool> SaveServiceauftrag(ServiceauftragAenderung dto);
}
