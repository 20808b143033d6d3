using System.Text.Json.Serialization.Metadata;

namespace Alnolin.Fib4.Shared;

/// <summary>The JSON contract of the Fib4 DTOs: the default reflection contract.</summary>
public class Fib4JsonResolver : DefaultJsonTypeInfoResolver
{
}
