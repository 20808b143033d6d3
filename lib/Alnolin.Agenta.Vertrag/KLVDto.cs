/*
 * Extends VertragsDto with BUZ, benefit and payout fields plus its own nested Foerderungsarten
 * enum and FoerderungBAV and FoerderungRiester classes. These share names with those in FrvRvDto
 * but are distinct types.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class KLVDto : VertragsDto
{
    /// <summary>
    /// Nojv sits second and shifts every later value. Private is 2 here but 1 in
    /// FrvRvDto.Foerderungsarten, so casting by number changes meaning: Private (2) becomes Riester
    /// there. bAV aliases BAV at 0.
    /// </summary>
    public enum Foerderungsarten
    {
        BAV,
        Nojv,
        Private,
        Riester,
        Ruerup,
        VWL,
        bAV = BAV,
    }

    public class FoerderungBAV
    {
        /// <summary>
        /// Uses the same numbers 1 to 6 as FrvRvDto's Durchfuehrungswege, so mapping by number
        /// works. The four underscored names there are spelled without underscores here, so those
        /// do not match by name. Pensionskasse and DirektVers are aliases for 1 and 2.
        /// </summary>
        public enum Durchfuehrungswege
        {
            Pensionskasse363 = 1,
            Direktversicherung40b = 2,
            Unterstuetzungskasse = 3,
            Pensionsfonds363 = 4,
            Direktzusage = 5,
            Direktversicherung363 = 6,
            Pensionskasse = Pensionskasse363,
            DirektVers = Direktversicherung40b,
        }

        public decimal? Anspruch_AR { get; set; }
        public decimal? Anspruch_BU { get; set; }
        public decimal? Anspruch_HR { get; set; }
        public decimal? Anspruch_Kapital { get; set; }
        public Durchfuehrungswege? Durchfuehrungsweg { get; set; }
        public string? Finanzierungdurch { get; set; }
        public string? Fondsname { get; set; }
        public bool? GespaltenesBezugsrecht { get; set; }
        public bool? Hybridprodukt { get; set; }
    }

    /// <summary>
    /// Foerderungsberechtigt is a raw byte? here, not the Foerderungsberechtigungen enum that
    /// FrvRvDto uses, so a mapping between them must convert by number.
    /// </summary>
    public class FoerderungRiester
    {
        public byte? Foerderungsberechtigt { get; set; }
        public byte? Beitragsbestimmung { get; set; }
        public bool? Aufbauphase { get; set; }
        public decimal? BeginnZahlung { get; set; }
    }

    public decimal? AblaufLst { get; set; }
    /// <summary>
    /// Null until a FoerderungBAV block is attached. Riester below behaves the same way.
    /// </summary>
    public FoerderungBAV? BAV { get; set; }
    public bool? BUZ { get; set; }
    public bool? BUZ_Befreiung { get; set; }
    public decimal? BUZ_Beitragsanteil { get; set; }
    public DateTime? BUZ_Leistungszeit { get; set; }
    public decimal? BUZ_Rente { get; set; }
    public DateTime? BUZ_Risikozeit { get; set; }
    /// <summary>
    /// BUZ_Risikozuschlag is an int? here but a decimal? in FLVDto, so fractional values cannot be
    /// copied over without rounding.
    /// </summary>
    public int? BUZ_Risikozuschlag { get; set; }
    /// <summary>
    /// Non-nullable and reads 0 until set, whereas FoerderungRiester.BeginnZahlung is nullable.
    /// </summary>
    public decimal BeginnZahlung { get; set; }
    public decimal? BeguenstigtLeben { get; set; }
    public decimal? BeguenstigtTod { get; set; }
    public DateTime? BeitragBis { get; set; }
    public decimal? BruttoBeitrag { get; set; }
    /// <summary>
    /// Nullable, unlike FRVDto.Foerderungsart, so an unset value reads null rather than BAV.
    /// </summary>
    public Foerderungsarten? Foerderungsart { get; set; }
    public decimal? GesRente { get; set; }
    public long LVID { get; set; }
    public DateTime? RenteBegin { get; set; }
    public FoerderungRiester? Riester { get; set; }
    public decimal? RueckKauf { get; set; }
    public DateTime? RueckKaufDatum { get; set; }
    public decimal? TFSumme { get; set; }
    /// <summary>
    /// UZV is a bool? here but an int? in FLVDto. UZVSumme holds the related amount separately.
    /// </summary>
    public bool? UZV { get; set; }
    public decimal? UZVSumme { get; set; }
    public string? Ueberschuss { get; set; }
    public decimal? VersPerson { get; set; }
    public decimal? VersSumme { get; set; }
    public string? Verwendungszweck { get; set; }
}
