namespace Alnolin.Fib4.Shared;

/// <summary>The income and provision goals of the head of the household or the partner.</summary>
public class GPVersorgungPerson
{
    public decimal PersonID { get; set; }
    public string Name { get; set; } = "";
    public DateTime? Geburtsdatum { get; set; }
    public decimal Bruttoeinkommen { get; set; }
    public decimal Nettoeinkommen { get; set; }
    public decimal AnzahlGehaelter { get; set; }
    public decimal VermoegenswirksameLeistungen { get; set; }
    public decimal Kindergeld { get; set; }
    public decimal Unterhalt { get; set; }
    /// <summary>The monthly rates of the person's goals.</summary>
    public decimal Budget => Ziele.Sum(z => z.Beitrag);
    public int? Rentenjahr { get; set; }
    public List<GPVersorgungsziel> Ziele { get; set; } = [];
}
