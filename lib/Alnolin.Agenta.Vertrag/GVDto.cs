/*
 * Extends VertragsDto with optional VS amounts and flags, plus three lists that start empty:
 * Betriebsarten, Risikoorte and Gefahren.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class GVDto : VertragsDto
{
    public string? Bedingungswerk { get; set; }
    /// <summary>
    /// Betriebsart is a single string kept beside the Betriebsarten id list. Neither is derived
    /// from the other here.
    /// </summary>
    public string? Betriebsart { get; set; }
    public List<int> Betriebsarten { get; set; } = [];
    /// <summary>
    /// Non-nullable, so it reads 0 until assigned.
    /// </summary>
    public int GVID { get; set; }
    public bool? GoldeneRegel { get; set; }
    public List<int> Risikoorte { get; set; } = [];
    public decimal? UnterversicherungsverzichtBis { get; set; }
    public bool? UpdateGarantie { get; set; }
    public decimal? VSAutoinhalt { get; set; }
    public decimal? VSBetriebsschliessung { get; set; }
    public decimal? VSBetriebsunterbrechung { get; set; }
    public decimal? VSEinrichtung { get; set; }
    public decimal? VSElektronik { get; set; }
    public decimal? VSGesamt { get; set; }
    public decimal? VSVorsorge { get; set; }
    public decimal? VSWarenVorraete { get; set; }
    public decimal? VSWerbeanlagen { get; set; }
    public decimal? VerzichtGrobeFahrlaessigkeit { get; set; }
    public List<Gefahren> Gefahren { get; set; } = [];
}
