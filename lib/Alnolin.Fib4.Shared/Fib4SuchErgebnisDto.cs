/*
 * Holds one contract found by the contract search as a flat row, with numbers and names of
 * customer, company, product, client and the two agents AV1 and AV2. VertragsExplorerExport writes
 * VertragsId, VSNr, Kunde, Name, Vorname, Sparte, Produkt, Gesellschaft, Status, Beginn, Ende, ZW
 * and Beitrag as its fixed columns, with the dates as dd.MM.yyyy.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

public class Fib4SuchErgebnisDto
{
    public string? ANR { get; set; }
    public string? AV1 { get; set; }
    public string? AV1Name { get; set; }
    public string? AV2 { get; set; }
    public string? AV2Name { get; set; }
    public string? AgenturNr { get; set; }
    public DateTime Antragsdatum { get; set; }
    public DateTime Beginn { get; set; }
    public decimal Beitrag { get; set; }
    public decimal Einheiten { get; set; }
    public DateTime Ende { get; set; }
    /// <summary>
    /// Extra values keyed by column name; the export looks up each requested column here and writes
    /// an empty cell when the key is missing or its Text is null.
    /// </summary>
    public Dictionary<string, ExplorerExportwert> Exportwerte { get; set; } = [];
    public string? GNr { get; set; }
    public string? Gesellschaft { get; set; }
    public bool Gewerbe { get; set; }
    public string? KNr { get; set; }
    public string? Kunde { get; set; }
    public string? MNr { get; set; }
    public string? MandantName { get; set; }
    public string? Name { get; set; }
    public string? PNr { get; set; }
    public string? Produkt { get; set; }
    public decimal Prozent { get; set; }
    public DateTime? SPAbDatum { get; set; }
    public string? Sparte { get; set; }
    public string? Status { get; set; }
    public string? VPName { get; set; }
    public string? VSNr { get; set; }
    public decimal VertragsId { get; set; }
    public string? Vorname { get; set; }
    public decimal WS { get; set; }
    public string? ZW { get; set; }
}
