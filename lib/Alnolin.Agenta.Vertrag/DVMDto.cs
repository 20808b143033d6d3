/*
 * Extends VertragsDto with two optional dates, each null until recorded.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class DVMDto : VertragsDto
{
    public DateTime? Datenverwendung { get; set; }
    public DateTime? Kommunikation { get; set; }
}
