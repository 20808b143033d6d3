/*
 * Holds a bank account as a detail row, taking its ID from DetailDto, with IBAN, BIC, holder and a
 * main-account flag.
 */
namespace Alnolin.Agenta.Shared;

/// <summary>A bank account (detail row).</summary>
public class BankDto : DetailDto
{
    public string? IBAN { get; set; }
    public string? BIC { get; set; }
    public string? Bank { get; set; }
    public string? Inhaber { get; set; }
    public string? Verwendungszweck { get; set; }
    public string? Kommentar { get; set; }
    public decimal Freistellungsauftrag { get; set; }
    /// <summary>
    /// Nothing here limits how many accounts carry this flag.
    /// </summary>
    public bool Hauptbankverbindung { get; set; }
}
