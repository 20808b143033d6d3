/*
 * Holds a contract proposal, filled once through its primary constructor. GPVorschlagsaenderung
 * refers to it by VertragsID to set a new status.
 */
namespace Alnolin.Fib4.Shared;

/// <summary>A contract proposal of the customer (BER_Vertraege).</summary>
public class GPVorschlag(decimal vertragsID, string sparte, string gesellschaft, string vp, decimal beitrag, string zahlweise, DateTime? beginndatum, DateTime? endedatum)
{
    public decimal VertragsID { get; set; } = vertragsID;
    public string Sparte { get; set; } = sparte;
    public string Gesellschaft { get; set; } = gesellschaft;
    public string VP { get; set; } = vp;
    public decimal Beitrag { get; set; } = beitrag;
    public string Zahlweise { get; set; } = zahlweise;
    /// <summary>
    /// Begin and end dates may be unknown, so both are nullable.
    /// </summary>
    public DateTime? Beginndatum { get; set; } = beginndatum;
    public DateTime? Endedatum { get; set; } = endedatum;
}
