/*
 * Carries a file name, a content type and the content bytes, each starting empty rather than null.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Fib4.Shared;

public class ExplorerExportdatei
{
    public string Dateiname { get; set; } = "";
    public string Inhaltstyp { get; set; } = "";
    public byte[] Inhalt { get; set; } = [];
}
