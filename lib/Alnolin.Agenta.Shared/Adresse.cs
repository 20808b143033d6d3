using System.Data;
using BJ.DB;

namespace Alnolin.Agenta.Shared;

public class Adresse
{
    public string Strasse { get; set; } = "";
    public string Hausnummer { get; set; } = "";
    public string Postleitzahl { get; set; } = "";
    public string Ort { get; set; } = "";
    public string Landeskennzeichen { get; set; } = "";

    /// <summary>The address from the columns Strasse, Hausnummer, Postleitzahl, Ort and Landeskennzeichen of a row.</summary>
    public static Adresse LoadFromDataRow(DataRow r) => new()
    {
        Strasse = r.fs("Strasse"),
        Hausnummer = r.fs("Hausnummer"),
        Postleitzahl = r.fs("Postleitzahl"),
        Ort = r.fs("Ort"),
        Landeskennzeichen = r.fs("Landeskennzeichen"),
    };
}
