namespace Alnolin.Agenta.Shared;

public class PersonenLookupDto
{
    public DateTime Geburtsdatum { get; set; }
    public DateTime? Geburtstag { get; set; }
    public Geschlecht Geschlecht { get; set; }
    public decimal ID { get; set; }
    public decimal KundenId { get; set; }
    public string? KundenNummer { get; set; }
    public string? Name { get; set; }
    public string? PersNr { get; set; }
    public string? Vorname { get; set; }
}
