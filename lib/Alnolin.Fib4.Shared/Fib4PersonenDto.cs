using Alnolin.Agenta.Kunde;

namespace Alnolin.Fib4.Shared;

/// <summary>A person with its cooperation documents.</summary>
public class Fib4PersonenDto : PersonenDto
{
    /// <summary>Document id (Kennzeichen) per cooperation document type; null leaves the stored ones untouched.</summary>
    public Dictionary<long, Guid>? Zusammenarbeit { get; set; }
}
