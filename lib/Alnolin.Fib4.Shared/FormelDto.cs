namespace Alnolin.Fib4.Shared;

/// <summary>A commission formula of a product; ID 0 is a new one.</summary>
public class FormelDto
{
    public decimal ID { get; set; }
    public string Provisionsart { get; set; } = "";
    public DateOnly Beginn { get; set; }
    public DateOnly Ende { get; set; }
    public int Haftungszeit { get; set; }
    public decimal Stornoprozente { get; set; }
    public int Vorlaufzeit { get; set; }
    public int AnzahlRaten { get; set; }
    /// <summary>The client that receives the money; for EIN and WS it is the formula's client.</summary>
    public decimal Geldeingang { get; set; }
    public decimal Mandant { get; set; }
    public int Verteilungsart { get; set; }
    public string? Eingang { get; set; }
    public string? Ausgang { get; set; }

    /// <summary>The stored distribution type as a number; null for NULL, blank or non-numeric values.</summary>
    public static int? ToVerteilungsart(object? value)
        => int.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), out int v) ? v : null;
}
