using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class VertragsstatusDto
{
    public enum Vertragsstatus
    {
        Stammdaten,
        Antrag,
        Policiert,
        Vertrag,
        Beitragsfrei,
        Ruhend,
        Fremdvertrag,
    }

    public Vertragsstatus Art { get; set; }
    public string? Gruppe { get; set; }

    /// <summary>The status named by the stored text (the enum member of that name, ignoring case).</summary>
    public static Vertragsstatus ToVertragsstatus(string? text)
        => Enum.TryParse(text?.Trim(), true, out Vertragsstatus status) && Enum.IsDefined(status)
            ? status
            : throw new ArgumentException($"Unbekannter Vertragsstatus: {text}");

    /// <summary>The stored group name; empty text gives null.</summary>
    public static string? ToGruppe(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>The text stored for the status.</summary>
    public static string ToDbString(Vertragsstatus status) => status.ToString();

    public static VertragsstatusDto Fake => new() { Art = Vertragsstatus.Vertrag, Gruppe = "Bestand" };
}
