/*
 * Holds a person's tax data: class, numbers, tax office and child allowance, then name, address
 * and contact fields of the tax adviser.
 */
namespace Alnolin.Agenta.Shared;

/// <summary>Tax data of a person and its tax adviser.</summary>
public class Steuern
{
    public decimal ID { get; set; }
    /// <summary>
    /// A plain int with no range enforced here; a fresh object holds 0.
    /// </summary>
    public int Steuerklasse { get; set; }
    public string? Steuernummer { get; set; }
    public string? Steueridentifikationsnummer { get; set; }
    public string? Finanzamt { get; set; }
    public decimal Kinderfreibetrag { get; set; }
    /// <summary>
    /// The adviser's address is kept in flat strings, not in an Adresse, so Adresse.LoadFromDataRow
    /// does not fill it.
    /// </summary>
    public string? SteuerberaterName { get; set; }
    public string? SteuerberaterStrasse { get; set; }
    public string? SteuerberaterHausnummer { get; set; }
    public string? SteuerberaterPostleitzahl { get; set; }
    public string? SteuerberaterOrt { get; set; }
    public string? SteuerberaterTelefon { get; set; }
    public string? SteuerberaterFax { get; set; }
    public string? SteuerberaterEMail { get; set; }
    public string? SteuerberaterHandy { get; set; }
    public string? SteuerberaterWebsite { get; set; }
}
