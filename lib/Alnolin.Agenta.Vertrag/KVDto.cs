/*
 * Base for the KV DTOs, adding a non-nullable KVID and an optional VPID.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class KVDto : VertragsDto
{
    public long KVID { get; set; }
    public decimal? VPID { get; set; }
}
