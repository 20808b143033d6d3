/*
 * Carries three optional decimals and an optional Risiken reference, each null until assigned.
 */
namespace Alnolin.Agenta.Shared;

public class VerbundeneLeben
{
    public decimal? BeguenstigtTod { get; set; }
    public decimal? VN { get; set; }
    public decimal? VP { get; set; }
    public Risiken? VPRisiken { get; set; }
}
