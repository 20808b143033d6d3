using System.Data;

namespace Alnolin.Agenta.DB;

/// <summary>Collects the SET list and its parameters of a bulk contract change.</summary>
public class ProduktFieldBuilder
{
    /// <summary>The new product's row (ID, Gesellschaften, Sparte), or null when the product stays.</summary>
    public DataRow? produkt;
    public List<string> felder = [];
    public List<object> parameter = [];

    /// <summary>Adds "Column=@Column" and its value.</summary>
    public void AddField(string spalte, object wert)
    {
        felder.Add($"{spalte}=@{spalte}");
        parameter.Add("@" + spalte);
        parameter.Add(wert);
    }

    /// <summary>True when the contract row's Sparte is not the new product's Sparte.</summary>
    public bool IsDifferentSparte(DataRow vertrag)
        => !string.Equals(Convert.ToString(vertrag["Sparte"])?.Trim(), Convert.ToString(produkt?["Sparte"])?.Trim(), StringComparison.OrdinalIgnoreCase);
}
