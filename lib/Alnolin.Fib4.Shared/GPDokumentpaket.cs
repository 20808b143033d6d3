/*
 * Groups a document package's name, description and HTML footer with its list of templates, which
 * starts empty.
 */
namespace Alnolin.Fib4.Shared;

/// <summary>A document package with its templates.</summary>
public class GPDokumentpaket
{
    public int ID { get; set; }
    public string Bezeichnung { get; set; } = "";
    public string Beschreibung { get; set; } = "";
    public string HtmlFooter { get; set; } = "";
    public List<GPVorlage> Vorlagen { get; set; } = [];
}
