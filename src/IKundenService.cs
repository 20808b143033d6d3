/*
 * Contract for customer data: KundenDto loading and saving, and default firm or household
 * creation. It also reads lookup lists, typed documents, cooperation entries and interaction
 * history per person or customer. Removals are scoped by kundenId.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Alnolin.Agenta.Kunde;
using Alnolin.DBSpecial.Domain;
using Alnolin.DMS.Shared;
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.DB;

public interface IKundenService
{
    Task<KundenDto> GetSingle(decimal Id);
    Task<List<KundenDto>> Get(params decimal[] Ids);
    Task<List<string>> GetStatus();
    Task<KundenDto> Update(KundenDto k);
    Task<FirmenDto> CreateDefaultFirma();
    Task<HaushaltsDto> CreateDefaultHaushalt();
    Task<Dictionary<int, string>> GetBetriebsarten();

    Task<List<TypedDoc>> GetTypedDocs(decimal PID);
    Task<List<string>> GetBranchen();
    Task<Dictionary<int,string>> GetRechtsformen();
    Task<Dictionary<Dokumenttyp, string>> GetZusammenarbeit(decimal PID);
    Task<List<Fib4InteraktionDto>> GetInteraktionshistorie(decimal KID);
    /// <summary>
    /// The document type is passed as long here, while GetZusammenarbeit keys its result by the
    /// Dokumenttyp enum. The return type is Guid?, whereas DeleteRabattverein yields decimal?.
    /// </summary>
    Task<Guid?> DeleteZusammenarbeit(decimal kundenId, decimal personenId, long dokumenttyp);
    Task<decimal?> DeleteRabattverein(decimal kundenId, decimal mitgliedschaftId);
    Task DeletePerson (decimal kundenId, decimal personenId);
    Task DeleteDetail(decimal kundenId, decimal personenId, string detail, decimal detailId);
}
