namespace Alnolin.Agenta.Shared;

/// <summary>A bank account of a person.</summary>
public class BankDto : DetailDto
{
    public string? Bank { get; set; }
    public string? IBAN { get; set; }
    public string? BIC { get; set; }
    public string? Inhaber { get; set; }
    public string? Verwendungszweck { get; set; }
    public string? Kommentar { get; set; }
    public decimal Freistellungsauftrag { get; set; }
    public bool Hauptbankverbindung { get; set; }
}
