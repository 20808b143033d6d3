namespace Alnolin.Fib4.Shared;

/// <summary>A company's membership in a discount club; Id 0 is a new membership.</summary>
public class Fib4RabattvereinMitgliedschaft
{
    public decimal Id { get; set; }
    public decimal RabattvereinId { get; set; }
}
