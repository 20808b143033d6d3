using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

/// <summary>A product of a company in one line of business, with its commission formulas.</summary>
public class Fib4ProduktDto : AgentaDto
{
    public decimal Id { get; set; }
    public string Nummer { get; set; } = "";
    public string Sparte { get; set; } = "";
    public string Langbezeichnung { get; set; } = "";
    public string? Tarif { get; set; }
    public DateTime GueltigVon { get; set; }
    public DateTime GueltigBis { get; set; }
    public decimal GesellschaftsId { get; set; }
    public string? Bemerkung { get; set; }
    /// <summary>Whether the product is subject to VAT.</summary>
    public bool USt { get; set; }
    /// <summary>The rating (stars).</summary>
    public int? Kompasse { get; set; }
    /// <summary>The liability type; only liability products (Sparte PH) have one.</summary>
    public decimal? Haftpflichtart { get; set; }
    /// <summary>Not stored globally: sustainability is kept per client in NachhaltigkeitJeMandant.</summary>
    public bool Nachhaltig { get; set; }
    /// <summary>Client id to sustainability (null: not set).</summary>
    public Dictionary<decimal, bool?>? NachhaltigkeitJeMandant { get; set; }
    public List<FormelDto>? Formeln { get; set; }

    public static Fib4ProduktDto Fake => new()
    {
        Id = 1,
        Nummer = "1",
        Sparte = "PH",
        Langbezeichnung = "Privathaftpflicht Komfort",
        Tarif = "PHV-K 2024",
        GueltigVon = new DateTime(2024, 1, 1),
        GueltigBis = new DateTime(9999, 12, 31),
        GesellschaftsId = 1,
        Kompasse = 4,
        Haftpflichtart = 1,
        Formeln = [new FormelDto { ID = 1, Provisionsart = "AP", Mandant = 1, Geldeingang = 1, Beginn = new DateOnly(2024, 1, 1), Ende = new DateOnly(9999, 12, 31), Stornoprozente = 10, Haftungszeit = 60 }],
    };
}
