/*
 * Extends VertragsDto with many optional counts, flags, amounts and texts, including a group of
 * fields prefixed TH. HPSparte, PHID and EDiensthaftpflichtPartner are the only non-nullable value
 * fields.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class PHDto : VertragsDto
{
    public int? AnzVermEinh { get; set; }
    public int? Anzahl { get; set; }
    public int? AnzahlKinder { get; set; }
    public int? ArtVermEinh { get; set; }
    public bool? BeEntladeschaeden { get; set; }
    public int? Berechnungsvorgabe { get; set; }
    public int? BesondEinschl { get; set; }
    public string? Bootsart { get; set; }
    public int? DeckMiet { get; set; }
    public int? DeckPers { get; set; }
    public int? DeckSach { get; set; }
    public int? DeckVerm { get; set; }
    public bool? DurchgehendVV { get; set; }
    /// <summary>
    /// Nullable, so it can record "unknown". EDiensthaftpflichtPartner, two lines below, is a plain
    /// bool and reads false until set.
    /// </summary>
    public bool? EBeweglicheSachen { get; set; }
    public bool? EDiensthaftpflicht { get; set; }
    public bool EDiensthaftpflichtPartner { get; set; }
    public int? EGewaess { get; set; }
    public int? EGewaessVolumen { get; set; }
    public int? ENebenber { get; set; }
    public int? ENebenberVerdienst { get; set; }
    public int? GewBaujahr { get; set; }
    /// <summary>
    /// Reads 0 until assigned, so an unset HPSparte cannot be told from a real 0.
    /// </summary>
    public int HPSparte { get; set; }
    public decimal? Jahresbruttomiete { get; set; }
    public int? LageTank { get; set; }
    /// <summary>
    /// Optional timestamp. Nothing in this class sets it.
    /// </summary>
    public DateTime? LastUpdate { get; set; }
    public int? MaklerTrf { get; set; }
    public int? MitPartner { get; set; }
    public int? MotorLeistung { get; set; }
    /// <summary>
    /// MotorkwPS is text while MotorLeistung is an int?. Nothing here keeps the two in step.
    /// </summary>
    public string? MotorkwPS { get; set; }
    public long PHID { get; set; }
    public int? Pauschal { get; set; }
    public int? SegelFlaeche { get; set; }
    public decimal? Selbstbehalt { get; set; }
    public int? THAnzahlHunde { get; set; }
    public int? THAnzahlPferde { get; set; }
    public int? THAuslandMonat { get; set; }
    /// <summary>
    /// THHunderasse, THMischlingsRasse and THPferderasse are decimal? rather than text, so they
    /// hold numeric values.
    /// </summary>
    public decimal? THHunderasse { get; set; }
    public int? THKampfhund { get; set; }
    public int? THKutsche { get; set; }
    public string? THLebensnummer { get; set; }
    public decimal? THMischlingsRasse { get; set; }
    public decimal? THPferderasse { get; set; }
    public int? THReitverein { get; set; }
    public string? THTiername { get; set; }
    public string? Tarifauswahl { get; set; }
    public int? VolumenTank { get; set; }
    public int? VorschaedenAnzahl { get; set; }
    public decimal? VorschaedenHoehe { get; set; }
    /// <summary>
    /// VorKuendigung declares no members, so any non-null value stored here is unnamed.
    /// </summary>
    public VorKuendigung? VorvertragGekuendigtDurch { get; set; }
}
