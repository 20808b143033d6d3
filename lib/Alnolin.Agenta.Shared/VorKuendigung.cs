/*
 * Enum that declares no members, so every value it can hold, the default 0 included, has no name.
 */
namespace Alnolin.Agenta.Shared;

public enum VorKuendigung
{
}
