/*
 * Implements IKundenService with canned in-memory data, so nothing is read from or written to any
 * store. Every method returns an already completed task. Lookups ignore their IDs and return fixed
 * households and firms. Delete methods change nothing. Firm results go through LocalFirma, which
 * turns any FirmenDto into a Fib4FirmenDto by a JSON round trip.
 */
using Alnolin.Agenta.Kunde;
using Alnolin.Fib4.Shared;
using Alnolin.DMS.Shared;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Alnolin.Agenta.DB;

public class FakeKundenService : IKundenService
{
    /// <summary>
    /// Passes FirmenDto.Fake through LocalFirma, so callers get a Fib4FirmenDto rather than the
    /// base type.
    /// </summary>
    public async Task<FirmenDto> CreateDefaultFirma()
    {
        return await Task.FromResult(LocalFirma(FirmenDto.Fake));
    }

    public async Task<HaushaltsDto> CreateDefaultHaushalt()
    {
        return await Task.FromResult(HaushaltsDto.Fake());
    }

    /// <summary>
    /// Id is ignored, and each call yields a firm built the same way as in CreateDefaultFirma.
    /// </summary>
    public async Task<KundenDto> GetSingle(decimal Id)
    {
        return await Task.FromResult(LocalFirma(FirmenDto.Fake));
    }

    public Task<Dictionary<int, string>> GetBetriebsarten()
    {
        return Task.FromResult(new Dictionary<int, string> { { 1, "Betriebsart 1" }, { 2, "Betriebsart 2" } });
    }

    public Task<List<string>> GetStatus()
    {
        return Task.FromResult("Status 1, Status 2".Split(',').ToList());
    }

    public async Task<List<TypedDoc>> GetTypedDocs(decimal PID)
    {
        return await Task.FromResult(
            new List<TypedDoc>
            {
                new TypedDoc { Beschreibung = "Beschreibung", Bezeichnung = "Bezeichnung", DetailID = 0 }
            });
    }

    public async Task<List<string>> GetBranchen()
    {
        return await Task.FromResult(new List<string>());
    }

    public async Task<Dictionary<int, string>> GetRechtsformen()
    {
        return await Task.FromResult(new Dictionary<int, string>());
    }

    /// <summary>
    /// The last two keys are cast from plain numbers that match no named Dokumenttyp member.
    /// </summary>
    public async Task<Dictionary<Dokumenttyp, string>> GetZusammenarbeit(decimal PID)
    {
        return await Task.FromResult(
            new Dictionary<Dokumenttyp, string>
            {
                { Dokumenttyp.Dachvertrag_Sachversicherung, "1" },
                { Dokumenttyp.Dachvertrag_Lebensversicherung, "1" },
                { (Dokumenttyp)128, "2" },
                { (Dokumenttyp)1024, "1" }
            });
    }

    public async Task<KundenDto> Update(KundenDto k)
    {
        // A FirmenDto comes back as a Fib4FirmenDto: a converted copy, or the same object if it
        // already is one. Any other KundenDto is returned unchanged.
        return await Task.FromResult(k is FirmenDto firmenKunde ? LocalFirma(firmenKunde) : k);
    }

    public async Task<List<Fib4InteraktionDto>> GetInteraktionshistorie(decimal KID)
    {
        return await Task.FromResult(new List<Fib4InteraktionDto>());
    }

    public async Task<List<KundenDto>> Get(params decimal[] Ids)
    {
        // Ids are ignored, and the list always holds three entries, two households then one firm,
        // even for zero or many IDs.
        return await Task.FromResult(new List<KundenDto>
        {
            HaushaltsDto.Fake(),
            HaushaltsDto.Fake(),
            LocalFirma(FirmenDto.Fake)
        });
    }

    public Task<Guid?> DeleteZusammenarbeit(decimal kundenId, decimal personenId, long dokumenttyp)
    {
        // Nothing is removed, and the result is always null.
        return Task.FromResult<Guid?>(null);
    }

    /// <summary>
    /// Converts a firm to the Fib4 subtype so every firm this service hands out has the same
    /// runtime type.
    /// </summary>
    private static Fib4FirmenDto LocalFirma(FirmenDto firma)
    {
        // An existing Fib4FirmenDto is returned as the same instance, so its lists are not reset
        // below.
        if (firma is Fib4FirmenDto fibFirma)
            return fibFirma;

        var options = new JsonSerializerOptions
        {
            TypeInfoResolver = new Fib4JsonResolver()
        };
        // Serializing and then deserializing with the same resolver copies the members that its
        // contract covers into a new Fib4FirmenDto object.
        var json = JsonSerializer.Serialize(firma, options);
        var converted = JsonSerializer.Deserialize<Fib4FirmenDto>(json, options);
        // Both members are overwritten after deserializing, so a converted firm starts with no
        // memberships and a fresh, empty BAV detail object, whatever the JSON held.
        converted.Rabattvereinsmitgliedschaften = [];
        converted.BavDetails = new Fib4BAvDto();
        return converted;
    }

    public Task<decimal?> DeleteRabattverein(decimal kundenId, decimal mitgliedschaftId)
    {
        return Task.FromResult<decimal?>(null);
    }

    /// <summary>
    /// Like DeleteDetail below, this completes at once without changing anything.
    /// </summary>
    public Task DeletePerson(decimal kundenId, decimal personenId)
    {
        return Task.CompletedTask;
    }

    public Task DeleteDetail(decimal kundenId, decimal personenId, string detail, decimal detailId)
    {
        return Task.CompletedTask;
    }
}
