using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>An extra entry of an employee: a kind and its text.</summary>
public class ZusatzDto : DetailDto
{
    public string? Art { get; set; }
    public string? Text { get; set; }
}
