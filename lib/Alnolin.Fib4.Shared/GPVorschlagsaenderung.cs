namespace Alnolin.Fib4.Shared;

/// <summary>A new status for a contract proposal.</summary>
public class GPVorschlagsaenderung
{
    public decimal VertragsID { get; set; }
    public string Status { get; set; } = "";
}
