/*
 * Contract for GespraechsprotokollDto records. It loads by int id or by customer, each within a
 * decimal mandant, and saves records. It also applies a GPVorschlagsaenderung to a beratung,
 * builds print fields synchronously, and stores a titled PDF byte array, returning a decimal.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.DB;

public interface IGPService
{
    Task<GespraechsprotokollDto> Load(int id, decimal mandant);
    Task<GespraechsprotokollDto> FuerKunde(decimal kunde, decimal mandant);
    Task<GespraechsprotokollDto> Save(GespraechsprotokollDto dto);
    Task Vorschlag(int beratung, GPVorschlagsaenderung aenderung);
    /// <summary>
    /// Synchronous: assembles print fields for one appointment.
    /// </summary>
    Dictionary<string, object> Druckdaten(GespraechsprotokollDto dto, int termin);
    Task<decimal> DmsSpeichern(GespraechsprotokollDto dto, string titel, byte[] pdf);
}
