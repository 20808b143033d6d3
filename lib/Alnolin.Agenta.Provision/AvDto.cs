namespace Alnolin.Agenta.Provision;

/// <summary>
/// Carries a name, a client id, an employee id and a status text.
/// </summary>
public class AvDto
{
    public string? Bezeichnung { get; set; }
    public decimal MandantenID { get; set; }
    public decimal MitarbeiterID { get; set; }
    public string? Status { get; set; }
}
