using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

/// <summary>
/// Declares a contract data type that adds nothing to its base, ZinsprodukteDto.
/// </summary>
public class TGDto : ZinsprodukteDto
{
}
