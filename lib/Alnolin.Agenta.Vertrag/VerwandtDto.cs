/*
 * Links a contract to another by VertragsID, with an optional Seit date and a link kind from
 * eVerwGrad.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class VerwandtDto
{
    public enum eVerwGrad
    {
        Vorvertrag,
        Vorversicherung,
        VersichertenGemeinschaftung,
    }

    public string? Antragsnummer { get; set; }
    public DateTime? Seit { get; set; }
    public decimal VertragsID { get; set; }
    /// <summary>
    /// Unset, VerwGrad holds Vorvertrag, the enum's first member.
    /// </summary>
    public eVerwGrad VerwGrad { get; set; }
    /// <summary>
    /// Fake builds a new sample on every read.
    /// </summary>
    public static VerwandtDto Fake => new()
    {
        VertragsID = 1,
        Antragsnummer = "A-10001",
        Seit = new DateTime(2024, 1, 1),
        VerwGrad = eVerwGrad.Vorvertrag,
    };
}
