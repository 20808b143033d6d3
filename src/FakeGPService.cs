/*
 * Stands in for the protocol service without any storage. Each method returns a completed task
 * built only from its arguments or fixed values, so nothing persists between calls. Load and
 * FuerKunde always report the protocol as changeable.
 */
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.DB
{
    public class FakeGPService : IGPService
    {

        public Task<GespraechsprotokollDto?> Load(int id, decimal mandant)
        {
            // A new dto is built on every call, so edits made to one loaded result are not seen by
            // the next Load.
            return Task.FromResult<GespraechsprotokollDto?>(new GespraechsprotokollDto{ BeratungsID = id, MandantenID = mandant, KannAendern = true });
        }

        public Task<GespraechsprotokollDto?> FuerKunde(decimal kunde, decimal mandant)
        {
            // The consultation id is fixed at 1 whatever customer is passed.
            return Task.FromResult<GespraechsprotokollDto?>(new GespraechsprotokollDto { BeratungsID = 1, KundenID = kunde, MandantenID = mandant, KannAendern = true });

        }

        public Task<GespraechsprotokollDto> Save(GespraechsprotokollDto dto)
        {
            return Task.FromResult(dto);
        }

        public Task Vorschlag(int beratung, GPVorschlagsaenderung aenderung)
        {
            return Task.CompletedTask;
        }

        public Task<decimal> DmsSpeichern(GespraechsprotokollDto dto, string titel, byte[] pdf)
        {
            // Reports document id 1 for every save; the title and PDF bytes are ignored.
            return Task.FromResult(1M);
        }

        public Dictionary<string, object?> Druckdaten(GespraechsprotokollDto dto, int termin)
        {
            return [];
        }
    }
}
