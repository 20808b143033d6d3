using Alnolin.Agenta.Vertrag;
using Alnolin.Agenta.Vertragssuche;
using Alnolin.Agenta.Shared;
using Alnolin.Fib4.Shared;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Alnolin.Agenta.DB;

public class FakeVertragsService : IVertragsService
{
    public async Task<VertragsDto> GetSingle(decimal Id)
    {
        // Returns the same sample contract whatever Id is passed.
        return await Task.FromResult(VGVDto.Fake);
    }

    public async Task<List<VertragsDto>> Get(params decimal[] Ids)
    {
        // Always one sample contract, regardless of how many Ids are requested.
        return await Task.FromResult(new List<VertragsDto>{VGVDto.Fake});
    }

    public Task<List<GesellschaftsLookup>> GetGesellschaften()
    {
        return Task.FromResult(new List<GesellschaftsLookup>{ GesellschaftsLookup.Fake, GesellschaftsLookup.Fake });
    }

    public Task<List<VertragsstatusDto>> GetVertragsstatus()
    {
        return Task.FromResult(new List<VertragsstatusDto>{ VertragsstatusDto.Fake, VertragsstatusDto.Fake });
    }

    /// <summary>
    /// Echoes the input unchanged; nothing is persisted and no status history is written.
    /// </summary>
    public async Task<VertragsDto> Update(VertragsDto v)
    {
        return await Task.FromResult(v);
    }

    /// <summary>
    /// Async without await only to match the interface; always an empty dictionary.
    /// </summary>
    public async Task<Dictionary<string, string>> GetSAGruende() 
    {
        return new();
    }

    public async Task<Dictionary<string, string>> GetSAEGruende()
    {
        return new();
    }

    public Task<List<Fib4SuchErgebnisDto>> Suche(Fib4SuchDto dto)
    {
        var ergebnisse = new List<Fib4SuchErgebnisDto>();
        ergebnisse.Add(new Fib4SuchErgebnisDto { ANR="9999999", Name="Muster", Sparte="PH" });
        return Task.FromResult(ergebnisse);
    }

    public Task<ExplorerSetup> GetExplorerSetup() 
    {
        return Task.FromResult(new ExplorerSetup());
    }

    /// <summary>
    /// Reports as many changed contracts as IDs were submitted without changing any.
    /// </summary>
    public Task<VertragsSammelergebnis> SammelAendern(VertragsSammelaenderung aenderung)
    {
        return Task.FromResult(new VertragsSammelergebnis(aenderung.VertragsIDs.Count, "Verträge geändert."));
    }

    public Task<ExplorerExportdatei> ExportExplorer(ExplorerExportauftrag auftrag) 
    {
        // Builds the export from an empty row list, so the file holds no contract data.
        return Task.FromResult(VertragsExplorerExport.Erstellen(auftrag, new List<string>()));
    }

    public Task<List<string>> AlleSuchenLaden() 
    {
        return Task.FromResult(new List<string>());
    }

    public async Task<Fib4SuchDto> SucheLaden(string bezeichnung) 
    {
        return await Task.FromResult(new Fib4SuchDto());
    }


    /// <summary>
    /// Ignores the input and returns a new empty search.
    /// </summary>
    public async Task<Fib4SuchDto> SucheSpeichern(Fib4SuchDto dto, string bezeichnung) 
    {
        return await Task.FromResult(new Fib4SuchDto());
    }

    public async Task<List<ChronologieDto>> GetChronologie(decimal vID)
    {
        return await Task.FromResult(new List<ChronologieDto>{ ChronologieDto.Fake, ChronologieDto.Fake });
    }

    /// <summary>
    /// The arguments are ignored; the sample contract is returned for every Sparte.
    /// </summary>
    public Task<VertragsDto> CreateFromSparte(string sparte, decimal personenId, decimal produktId)
    {
        return Task.FromResult(VGVDto.Fake as VertragsDto);
    }
}
