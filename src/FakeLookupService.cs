/*
 * Implements the lookup service with fixed in-memory data instead of a data source, so code that
 * depends on the lookup interface can run without a database. Each method builds its result afresh
 * on every call and wraps it in an already completed task, so callers that change a returned
 * collection do not affect later calls. Arguments are ignored throughout, and no member keeps
 * state between calls. Most methods return two sample entries, the search and setup methods return
 * empty collections, and the service-order lookups throw instead of returning data.
 */
using Alnolin.Agenta.Lookup;
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.DB;

public class FakeLookupService : ILookupService
{
    public Task<Dictionary<decimal, string>> GetBeruflicheGefahren()
    {
        return Task.FromResult(new Dictionary<decimal, string>
        {
            { 1m, "BeruflicheGefahr 1" },
            { 2m, "BeruflicheGefahr 2" }
        });
    }

    public Task<Dictionary<decimal, string>> GetBerufsstatus()
    {
        return Task.FromResult(new Dictionary<decimal, string>
        {
            { 1m, "Berufsstatus 1" },
            { 2m, "Berufsstatus 2" }
        });
    }

    public Task<Dictionary<decimal, string>> GetFehlzeitenArten()
    {
        return Task.FromResult(new Dictionary<decimal, string>
        {
            { 1m, "FehlzeitenArt 1" },
            { 2m, "FehlzeitenArt 2" }
        });
    }

    /// <summary>
    /// The await on an already completed task gives the same two entries as the non-async methods;
    /// only the method's shape differs.
    /// </summary>
    public async Task<Dictionary<decimal, string>> GetHobbys()
    {
        return await Task.FromResult(new Dictionary<decimal, string>
        {
            { 1m, "Hobby" },
            { 2m, "Hobby 2" }
        });
    }

    public Task<Dictionary<decimal, string>> GetKarrierestufen()
    {
        return Task.FromResult(new Dictionary<decimal, string>
        {
            { 1m, "Karrierestufe 1" },
            { 2m, "Karrierestufe 2" }
        });
    }

    /// <summary>
    /// The two plans differ in Mandant (636 and 12345), so filtering by client keeps one entry
    /// each.
    /// </summary>
    public Task<List<KarriereplanLookup>> GetKarriereplaene()
    {
        return Task.FromResult(new List<KarriereplanLookup>
        {
            new()
            {
                ID = 1m,
                Mandant = 636,
                Stufe = 1,
                Bezeichnung = "Karrierestufe 1",
            },
            new()
            {
                ID = 2m,
                Mandant = 12345,
                Stufe = 2,
                Bezeichnung = "Karrierestufe 2",
            }
        });
    }

    public Task<List<string>> GetKommunikationsarten()
    {
        return Task.FromResult(new List<string>
        {
            "E-Mail gemeinschaftlich",
            "Handy privat",
            "Telefon geschäftlich"
        });
    }

    public Task<List<LandeskennzeichenDto>> GetLandeskennzeichen()
    {
        return Task.FromResult(new List<LandeskennzeichenDto> { LandeskennzeichenDto.Fake });
    }

    public Task<List<MandantenLookup>> GetMandantenListe()
    {
        // The list holds MandantenLookup.Fake twice, so callers get two entries rather than a
        // single one.
        return Task.FromResult(new List<MandantenLookup> { MandantenLookup.Fake, MandantenLookup.Fake });
    }

    public Task<List<MitarbeiterLookupDto>> GetMitarbeiterListe()
    {
        return Task.FromResult(new List<MitarbeiterLookupDto> { MitarbeiterLookupDto.Fake, MitarbeiterLookupDto.Fake });
    }

    public Task<List<Rabattverein>> GetRabattvereine()
    {
        return Task.FromResult(new List<Rabattverein> { Rabattverein.Fake, Rabattverein.Fake });
    }

    /// <summary>
    /// The exception is thrown when the method is called, not stored in a returned task, so it
    /// escapes even before an await.
    /// </summary>
    public Task<List<ServiceauftragDto>> GetServiceauftraege(Alnolin.Agenta.Shared.AgentaDto dto)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Nothing is stored; the save is always reported as successful.
    /// </summary>
    public Task<bool> SaveServiceauftrag(ServiceauftragAenderung dto)
    {
        return Task.FromResult(true);
    }

    public Task<Alnolin.Agenta.Shared.PersonenLookupDto> GetVN(decimal id)
    {
        return Task.FromResult(Alnolin.Agenta.Shared.PersonenLookupDto.Fake);
    }

    public Task<IEnumerable<Alnolin.Agenta.Shared.PersonenLookupDto>> GetVNs(string searchText)
    {
        return Task.FromResult<IEnumerable<Alnolin.Agenta.Shared.PersonenLookupDto>>(new List<Alnolin.Agenta.Shared.PersonenLookupDto>
        {
            Alnolin.Agenta.Shared.PersonenLookupDto.Fake,
            Alnolin.Agenta.Shared.PersonenLookupDto.Fake
        });
    }

    /// <summary>
    /// Splitting on the comma gives two entries, "Zusatz 1" and "Zusatz 2".
    /// </summary>
    public Task<List<string>> GetZusaetze()
    {
        return Task.FromResult("Zusatz 1,Zusatz 2".Split(',').ToList());
    }
    /// <summary>
    /// The dictionary of data states is ignored and the result is always empty, so callers receive
    /// no setup entries whatever they pass.
    /// </summary>
    public Task<Dictionary<string, object>> GetSetupData(Dictionary<string, DateTime> Datenstaende)
    {
        return Task.FromResult(
         new Dictionary<string, object>{
        }
        );
    }
    /// <summary>
    /// Unlike the other members this runs synchronously, and it returns 1, 2 and 3 whatever
    /// MandantenId is given.
    /// </summary>
    public List<decimal> GetEigeneMandanten(decimal MandantenId)
    {
        return [1m, 2m, 3m];
    }

    public Task<IEnumerable<Alnolin.Agenta.Shared.PersonenLookupDto>> GetPersonen(string searchText)
    {
        return Task.FromResult<IEnumerable<Alnolin.Agenta.Shared.PersonenLookupDto>>(new List<Alnolin.Agenta.Shared.PersonenLookupDto>());
    }

    public Task<List<Alnolin.Agenta.Shared.PersonenLookupDto>> GetPersonen(List<decimal> pIDs)
    {
        return Task.FromResult(new List<Alnolin.Agenta.Shared.PersonenLookupDto>());
    }

    public Task<List<ServiceauftragDto>> GetServiceauftraege<TDto>(decimal id)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// MAID is ignored; the call goes to the generic overload with 1, which throws
    /// NotSupportedException, so this overload throws too.
    /// </summary>
    public Task<List<ServiceauftragDto>> GetServiceauftraege(decimal? MAID = null)
    {
        return GetServiceauftraege<MitarbeiterDto>(1m);
    }
}
