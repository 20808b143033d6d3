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
    public eVerwGrad VerwGrad { get; set; }
}
