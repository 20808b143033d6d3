using System.Data;

namespace Alnolin.Agenta.Shared;

/// <summary>A postal address.</summary>
public class Adresse
{
    public string? Strasse { get; set; }
    public string? Hausnummer { get; set; }
    public string? Postleitzahl { get; set; }
    public string? Ort { get; set; }
    public string? Landeskennzeichen { get; set; }

    /// <summary>Reads the columns Strasse, Hausnummer, Postleitzahl, Ort and Landeskennzeichen of a row; DBNull gives null.</summary>
    public static Adresse LoadFromDataRow(DataRow row) => new()
    {
        Strasse = Text(row, "Strasse"),
        Hausnummer = Text(row, "Hausnummer"),
        Postleitzahl = Text(row, "Postleitzahl"),
        Ort = Text(row, "Ort"),
        Landeskennzeichen = Text(row, "Landeskennzeichen"),
    };

    private static string? Text(DataRow row, string column) => row[column] is DBNull ? null : row[column].ToString();
}
