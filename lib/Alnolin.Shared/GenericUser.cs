using Alnolin.Fib4.Shared;

namespace Alnolin.Shared;

public class GenericUser
{
    /// <summary>The employee id of the user.</summary>
    public decimal MAID { get; set; }
    public string Username { get; set; } = "";
    public List<Rolle> Rollen { get; set; } = [];
    /// <summary>The client the user works in.</summary>
    public Mandant? Mandant { get; set; }
}
