/*
 * Holds one commission booking of an employee on a contract: gross, cancellation reserve, net and
 * units as nullable amounts, with kind, commission kind and accounting kind as texts. The client
 * appears twice, as the booking's client and as the client receiving the money, each by id and
 * number.
 */
namespace Alnolin.Fib4.Shared;

/// <summary>A commission booking of an employee.</summary>
public class MitarbeiterProvisionDto
{
    public decimal Id { get; set; }
    public decimal VertragId { get; set; }
    public string? Antragsnummer { get; set; }
    public DateTime? AbrechDatum { get; set; }
    public decimal? Brutto { get; set; }
    public decimal? Stornoreserve { get; set; }
    public decimal? Netto { get; set; }
    public decimal? Einheiten { get; set; }
    public string? Art { get; set; }
    public string? Provisionsart { get; set; }
    public string? Abrechnungsart { get; set; }
    public decimal? MandantId { get; set; }
    public string? MandantNummer { get; set; }
    public decimal? GeldeingangsmandantId { get; set; }
    public string? GeldeingangsmandantNummer { get; set; }
}
