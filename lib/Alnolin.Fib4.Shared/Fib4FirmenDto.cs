using Alnolin.Agenta.Kunde;

namespace Alnolin.Fib4.Shared;

/// <summary>A company with its company pension details.</summary>
public class Fib4FirmenDto : FirmenDto
{
    public Fib4BAvDto? BavDetails { get; set; }
}
