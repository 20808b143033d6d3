using System.Text.Json;
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.Vertragssuche;

/// <summary>A saved contract search: the search form as JSON text.</summary>
public static class Suchvorlage
{
    public static Fib4SuchDto Laden(string vorlage) => JsonSerializer.Deserialize<Fib4SuchDto>(vorlage) ?? new Fib4SuchDto();

    public static string Speichern(Fib4SuchDto dto) => JsonSerializer.Serialize(dto);
}
