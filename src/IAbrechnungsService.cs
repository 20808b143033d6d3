/*
 * Contract for listing AbrechnungsDto entries and running an array of them, which yields a string.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Alnolin.Agenta.Abrechnung;
using System.Net.Http.Json;

namespace Alnolin.Agenta.DB;

public interface IAbrechnungsService
{
    Task<AbrechnungsDto[]> GetAbrechnungen();
    Task<string> Ausfuehren(AbrechnungsDto[] Auftraege);
}
