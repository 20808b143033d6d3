/*
 * Declares an asynchronous contract in which every member returns a Task, covering Vertrag records
 * and their lookups, searches, saved searches, explorer setup and export, and chronology. Record
 * and person ids are passed as decimal values.
 */
using Alnolin.Fib4.Shared;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;

namespace Alnolin.Agenta.DB
{
    public interface IVertragsService
    {
        Task<VertragsDto> GetSingle(decimal Id);
        /// <summary>
        /// Because Ids is a params array, callers may pass none, one or several ids, or an existing
        /// array.
        /// </summary>
        Task<List<VertragsDto>> Get(params decimal[] Ids);
        Task<List<GesellschaftsLookup>> GetGesellschaften();
        Task<List<VerwandtDto>> GetMoeglicheVertraegeVerwandt(decimal vid);
        Task<List<VertragsstatusDto>> GetVertragsstatus();
        Task<VertragsDto> Update(VertragsDto v);
        /// <summary>
        /// When inklArbeitgeber is omitted it is false.
        /// </summary>
        Task<List<PersonenLookupDto>> GetHaushaltspersonen(decimal kid, bool inklArbeitgeber = false);
        Task<Dictionary<string, string>> GetSAGruende();
        Task<Dictionary<string, string>> GetSAEGruende();
        Task<List<Fib4SuchErgebnisDto>> Suche(Fib4SuchDto dto);
        Task<ExplorerSetup> GetExplorerSetup();
        Task<VertragsSammelergebnis> SammelAendern(VertragsSammelaenderung aenderung);
        Task<ExplorerExportdatei> ExportExplorer(ExplorerExportauftrag auftrag);
        Task<List<string>> AlleSuchenLaden();
        /// <summary>
        /// The search is stored together with a Bezeichnung, and SucheLaden takes a string
        /// bezeichnung.
        /// </summary>
        Task<Fib4SuchDto> SucheSpeichern(Fib4SuchDto dto, string Bezeichnung);
        Task<Fib4SuchDto> SucheLaden(string bezeichnung);
        Task<List<ChronologieDto>> GetChronologie(decimal vID);
        Task<VertragsDto> CreateFromSparte(string sparte, decimal personenId, decimal produktId);
    }
}
