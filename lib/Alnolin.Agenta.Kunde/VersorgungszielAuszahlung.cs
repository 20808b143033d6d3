namespace Alnolin.Agenta.Kunde;

/// <summary>Payout plan of the provision goals: amounts with their years.</summary>
public class VersorgungszielAuszahlung
{
    public decimal Tilgung { get; set; }
    public int TilgungJahr { get; set; }
    public decimal Wunsch { get; set; }
    public int WunschJahr { get; set; }
    public decimal Rente { get; set; }
}
