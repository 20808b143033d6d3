/*
 * Adds two optional dates and a non-nullable decimal VMID to VertragsDto, with no logic.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class VMDto : VertragsDto
{
    public DateTime? Datenverwendung { get; set; }
    public DateTime? Kommunikation { get; set; }
    public decimal VMID { get; set; }
}
