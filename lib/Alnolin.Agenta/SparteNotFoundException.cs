/*
 * Declares an exception with only the implicit parameterless constructor, so it carries no custom
 * message.
 */
namespace Alnolin.Agenta;

public class SparteNotFoundException : Exception
{
}
