/*
 * Adds nothing to FondsDto, so only its runtime type sets it apart from the other fund DTOs.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class AFDto : FondsDto
{
}
